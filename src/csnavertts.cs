/*
 * Converts text to speech by posting a form to ttsurl and writing the returned audio bytes to a
 * file. SaveEng and SaveHan only pick the voice, clara or mijin, and start a coroutine that runs
 * over later frames, so the file does not exist yet when they return.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;

public class csnavertts : MonoBehaviour
{
    public string ttsurl = "https://naveropenapi.apigw.ntruss.com/voice/v1/tts";

    private enum Enum_Speacker
    {
        mijin,
        jinho,
        clara,
        matt,
        shinji,
        meimei,
        liangliang,
        jose,
        carmen
    }

    private enum Enum_ttsSpeed
    {
        Minus5=-5,Minus4=-4,Minus3=-3,Minus2=-2, Minus1=-1, Normal=0, Plus1=1, Plus2=2, Plus3=3, Plus4=4, Plus5=5
      
    }

    public void SaveEng(string ttssourcetext, string SaveFile)
    {
        StartCoroutine(ttsFileSave( ttssourcetext, "clara", SaveFile ));   //clara, matt
    }

    public void SaveHan(string ttssourcetext, string SaveFile)
    {
        StartCoroutine(ttsFileSave( ttssourcetext, "mijin", SaveFile )); //mijin, jinho
    }

    /// <summary>
    /// Does nothing for null or blank text or when SaveFile already exists, so an existing file is
    /// never requested again. speed is sent as its integer value from -5 to 5, with Normal as 0.
    /// </summary>
    private IEnumerator ttsFileSave( string ttssourcetext, string nspeaker, string SaveFile , Enum_ttsSpeed speed = Enum_ttsSpeed.Normal)
    {
        if (ttssourcetext == null) { yield break; }
        if (ttssourcetext.Trim().Equals("")) { yield break; }
        if (File.Exists(SaveFile) == true)       { yield break; }

        string url = ttsurl;

        WWWForm form = new WWWForm();
        form.AddField("speaker", nspeaker);
        form.AddField("speed", (int)speed);
        form.AddField("text", ttssourcetext);

        //speaker: 음성 합성에 사용할 성우, 현재 지원하는 성우는 음성 합성에서 제공하는 음성합성 API가 지원하는 성우를 참고
        //speed: 합성 음성 발화 속도(-5 ~ 5)
        //text: tts 문서 본문

        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(url, form);
        www.SetRequestHeader("X-NCP-APIGW-API-KEY-ID", "YOUR_CLIENT_ID");       //클라이언트ID
        www.SetRequestHeader("X-NCP-APIGW-API-KEY", "YOUR_CLIENT_SECRET"); //클라이언트 시크릿
        www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
        //Content-Type: 요청 본문에 들어 있는 값의 유형을 나타내는 것으로 'application/x-www-form-urlencoded'로 지정
        yield return www.SendWebRequest();

        // Errors are only logged; no file is written and the caller is not told.
        if (www.isNetworkError || www.isHttpError) {
            UnityEngine.Debug.Log(www.error);
        } else {
            // An empty body also leaves no file, so a later call requests the text again.
            if (www.downloadHandler.data.Length > 0) {
                System.IO.File.WriteAllBytes(SaveFile, www.downloadHandler.data);
            }
        }
        www.Dispose();
    }


}
