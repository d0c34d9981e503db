/*
 * Sends raw key events from many devices to panels, one panel per device. A panel is made from a
 * prefab the first time a device code appears. Rawinput splits "device:code" strings, turns each
 * code into a digit or letter and passes it to KeyInputhandle, while KeyInputhandle_Direct takes
 * text that is already decoded. Until a device is logged in, its keys build a rolling buffer that
 * UserLoginCheck looks up in the member table. After a match, the member is stored in dicuser and
 * starting records go through currentFdb, and from then on each input replaces the buffer as the
 * current answer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using UnityEngine;
using UnityEngine.UI;

public class csAndroidKeyReciever : MonoBehaviour
{
    public GameObject holder;
    public GameObject myPrefab;
    /// <summary>
    /// Maps a device code to its panel GameObject. GetDevice_go fills it at the same time as
    /// dickb_cs, so both maps always hold the same keys.
    /// </summary>
    public Dictionary<string, GameObject> dickb = new Dictionary<string, GameObject>();
    public Dictionary<string, csAndroidKeyInput> dickb_cs = new Dictionary<string, csAndroidKeyInput>();
    /// <summary>
    /// Maps a member id to the panel that member logged in on. UserLoginCheck adds to it and
    /// UserLogOut removes from it.
    /// </summary>
    public Dictionary<string, csAndroidKeyInput> dicuser = new Dictionary<string, csAndroidKeyInput>();
    public InputField tbdebugbox;
    public FirebaseRecordStore currentFdb;
    public Qcontroller nqcon;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Sets the flag only on panels already in dickb_cs. A panel made later starts with the field's
    /// default value.
    /// </summary>
    public void AllkeyBlock()
    {
        foreach (KeyValuePair<string, csAndroidKeyInput> kb in dickb_cs) 
        {
            kb.Value.keyBlock = true;
        }
    }

    public void Allkeyfree()
    {
        foreach (KeyValuePair<string, csAndroidKeyInput> kb in dickb_cs)
        {
            kb.Value.keyBlock = false;
        }
    }

    public void Testkb()
    {
        // Feeds the debug box text in as input from a fixed device code, through the same path a
        // real device uses.
        KeyInputhandle_Direct("11", tbdebugbox.text);
    }

    /// <summary>
    /// Updates the in-memory score and its label first, then stores the score under school, class,
    /// book, name index and member id.
    /// </summary>
    public void SetScore(csAndroidKeyInput cAk,int inputscore)
    {
        cAk.score = inputscore;
        cAk.tb_score.text = inputscore.ToString();
        currentFdb.InputScore(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, cAk.mem_id, inputscore);
    }

    public void UserLoginCheck(csAndroidKeyInput cAk)
    {
        // A panel that is logged in, or that already has a member id, never reaches the lookup.
        if (cAk.logined == true) return;
        if (cAk.mem_id.Equals(""))
        {
            //회원 조회
            DataRow[] rows;
            // A buffer of exactly 4 characters is taken as the end of an id and prefixed with the
            // school id. Single quotes are doubled so the value stays one string inside the
            // DataTable filter.
            if (cAk.keyBuffer.Length == 4)
            {
                rows = GameGlobals.Dtmembers.Select("mem_id = '" + (GameGlobals.SchooTopID + cAk.keyBuffer).Replace("'", "''") + "'");
            }
            else if (cAk.keyBuffer.Length > 4)
            {
                // With more than 4 characters only the last 4 are used, so the buffer "12345"
                // looks up SchooTopID + "2345".
                Debug.Log(cAk.keyBuffer.Substring(cAk.keyBuffer.Length - 4, 4));
                rows = GameGlobals.Dtmembers.Select("mem_id = '" + (GameGlobals.SchooTopID + cAk.keyBuffer.Substring(cAk.keyBuffer.Length - 4, 4)).Replace("'", "''") + "'");
            }
            else
            {
                // With fewer than 4 characters the buffer itself is matched as a full member id.
                rows = GameGlobals.Dtmembers.Select("mem_id = '" + cAk.keyBuffer.Replace("'", "''") + "'");
            }
            // With no match nothing changes and the buffer is kept, so later keys can complete the
            // id.
            if (rows.Length > 0)
            {
                cAk.logined = true;
                cAk.mem_id = rows[0]["mem_id"].ToString();
                cAk.nickname = rows[0]["mem_nickname"].ToString();
                cAk.korname = rows[0]["mem_name"].ToString();
                cAk.tbmem_nickname.text = cAk.korname;
                // Clearing the buffer here makes the caller's next display update show an empty
                // input.
                cAk.keyBuffer = "";
                cAk.tbstuinput.text = "";
                // Login writes a starting score of 0 and an empty answer record under question
                // index 9999 for this member.
                currentFdb.InputScore(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, cAk.mem_id, 0);
                currentFdb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, cAk.mem_id, 9999,"");
                // The check stops Dictionary.Add from throwing when the same member logs in again
                // on another panel.
                if (dicuser.ContainsKey(cAk.mem_id) == false)
                {
                    dicuser.Add(cAk.mem_id, cAk);
                    
                }
            }
        }
    }

    /// <summary>
    /// Removes only the dicuser entry. The panel's logined flag and mem_id are left as they are.
    /// </summary>
    public void UserLogOut(csAndroidKeyInput cAk)
    {
        if (dicuser.ContainsKey(cAk.mem_id))
        {
            dicuser.Remove(cAk.mem_id);
        }
    }

    /// <summary>
    /// Looks up or makes the device's panel, then handles input the same way as KeyInputhandle. The
    /// difference is that after login each input is also saved as this member's answer to nqcon's
    /// current question.
    /// </summary>
    public void KeyInputhandle_Direct(string devicecode, string input)
    {
        GameObject go_tg = GetDevice_go(devicecode);
        csAndroidKeyInput go_handle = go_tg.GetComponent<csAndroidKeyInput>();
        if (go_handle.logined == false)
        {
            // The buffer rolls: at 5 or more characters the oldest one is dropped before adding
            // the new input. So "12345" plus "6" becomes "23456", which keeps a single-key buffer
            // at 5 characters.
            if (go_handle.keyBuffer.Length > 4)
            {
                go_handle.keyBuffer = go_handle.keyBuffer.Substring(1) + input;
            }
            else
            {
                go_handle.keyBuffer += input;
            }
            UserLoginCheck(go_handle);
        }
        else
        {
            //답변 작성 중
            go_handle.keyBuffer = input;
            // The whole input is saved as the answer, replacing any earlier answer text for this
            // question.
            currentFdb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, go_handle.mem_id, nqcon.QuestionIndex, input);

        }
        // This runs after the login check, so a successful login shows an empty field and a failed
        // one shows the rolling buffer.
        go_handle.tbstuinput.text = go_handle.keyBuffer;

    }

    /// <summary>
    /// Works like KeyInputhandle_Direct but stores nothing remotely. After login the buffer only
    /// holds the latest key as the answer on screen.
    /// </summary>
    public void KeyInputhandle(csAndroidKeyInput cAk, string input)
    {
        if (cAk.logined == false)
        {
            if (cAk.keyBuffer.Length > 4)
            {
                cAk.keyBuffer = cAk.keyBuffer.Substring(1) + input;
            }
            else
            {
                cAk.keyBuffer += input;
            }
            UserLoginCheck(cAk);
        }
        else
        {
            //답변 작성 중
            cAk.keyBuffer = input;
        }
        cAk.tbstuinput.text = cAk.keyBuffer;

    }

    /// <summary>
    /// Adds a prefab instance under the holder without naming it or putting it in any dictionary,
    /// so device lookups never find it. The coroutine ends at once.
    /// </summary>
    public IEnumerator AddHolderItem()
    {
        GameObject instantiated = Instantiate(myPrefab);
        instantiated.transform.SetParent(holder.transform, false);
        yield break;
    }

    /// <summary>
    /// Makes a panel on first use. It is named after the device code and put in both dickb and
    /// dickb_cs, so later calls with the same code return that same object.
    /// </summary>
    public GameObject GetDevice_go(string devicecode)
    {
        GameObject OutputGo;
        if (dickb.ContainsKey(devicecode))
        {
            OutputGo = dickb[devicecode];
        }
        else
        {
            OutputGo = Instantiate(myPrefab);
            OutputGo.transform.SetParent(holder.transform, false);
            OutputGo.name = devicecode;
            dickb.Add(devicecode, OutputGo);
            dickb_cs.Add(devicecode, OutputGo.GetComponent<csAndroidKeyInput>());
        }

        return OutputGo;
    }

    /// <summary>
    /// Expects "device:code". Parts after the second colon are ignored, and a code that is not a
    /// number becomes 0, which matches no case. For example "A1:8" sends "1" to panel A1. A string
    /// with no colon, or an empty device part, is ignored, but a panel is still made for any other
    /// device even when its code matches no case.
    /// </summary>
    public void Rawinput(string rawkeystr)
    {
        if (rawkeystr.Contains(":"))
        {
            string[] rawkey_split = rawkeystr.Split(new string[] { ":" }, StringSplitOptions.None);
            string deviceid = rawkey_split[0];
            double inputkey;
            if (double.TryParse(rawkey_split[1], out inputkey) == false)
            {
                inputkey = 0;
            }
            if (!deviceid.Equals(""))
            {
                csAndroidKeyInput nowhandle = GetDevice_go(deviceid).GetComponent<csAndroidKeyInput>();
                switch (inputkey)
                {
                    // Backspace drops the last buffer character whether or not the device is
                    // logged in, and does nothing on an empty buffer.
                    case 67: //백스페이스
                        if (nowhandle.keyBuffer.Length > 0)
                        {
                            nowhandle.keyBuffer = nowhandle.keyBuffer.Substring(0, nowhandle.keyBuffer.Length - 1);
                            nowhandle.tbstuinput.text = nowhandle.keyBuffer;
                        }
                        break;
                    // Enter tries a login with the current buffer, then always clears it, so a
                    // failed try starts the next id from empty.
                    case 66: //엔터키
                        UserLoginCheck(nowhandle);
                        nowhandle.keyBuffer = "";
                        nowhandle.tbstuinput.text = "";
                        break;
                    //숫자
                    case 7:
                        KeyInputhandle(nowhandle, "0");
                        break;
                    case 8:
                        KeyInputhandle(nowhandle, "1");
                        break;
                    case 9:
                        KeyInputhandle(nowhandle, "2");
                        break;
                    case 10:
                        KeyInputhandle(nowhandle, "3");
                        break;
                    case 11:
                        KeyInputhandle(nowhandle, "4");
                        break;
                    case 12:
                        KeyInputhandle(nowhandle, "5");
                        break;
                    case 13:
                        KeyInputhandle(nowhandle, "6");
                        break;
                    case 14:
                        KeyInputhandle(nowhandle, "7");
                        break;
                    case 15:
                        KeyInputhandle(nowhandle, "8");
                        break;
                    case 16:
                        KeyInputhandle(nowhandle, "9");
                        break;
                    //키보드
                    case 29:
                        KeyInputhandle(nowhandle, "a");
                        break;
                    case 30:
                        KeyInputhandle(nowhandle, "b");
                        break;
                    case 31:
                        KeyInputhandle(nowhandle, "c");
                        break;
                    case 32:
                        KeyInputhandle(nowhandle, "d");
                        break;
                    case 33:
                        KeyInputhandle(nowhandle, "e");
                        break;
                    case 34:
                        KeyInputhandle(nowhandle, "f");
                        break;
                    case 35:
                        KeyInputhandle(nowhandle, "g");
                        break;
                    case 36:
                        KeyInputhandle(nowhandle, "h");
                        break;
                    case 37:
                        KeyInputhandle(nowhandle, "i");
                        break;
                    case 38:
                        KeyInputhandle(nowhandle, "j");
                        break;
                    case 39:
                        KeyInputhandle(nowhandle, "k");
                        break;
                    case 40:
                        KeyInputhandle(nowhandle, "l");
                        break;
                    case 41:
                        KeyInputhandle(nowhandle, "m");
                        break;
                    case 42:
                        KeyInputhandle(nowhandle, "n");
                        break;
                    case 43:
                        KeyInputhandle(nowhandle, "o");
                        break;
                    case 44:
                        KeyInputhandle(nowhandle, "p");
                        break;
                    case 45:
                        KeyInputhandle(nowhandle, "q");
                        break;
                    case 46:
                        KeyInputhandle(nowhandle, "r");
                        break;
                    case 47:
                        KeyInputhandle(nowhandle, "s");
                        break;
                    case 48:
                        KeyInputhandle(nowhandle, "t");
                        break;
                    case 49:
                        KeyInputhandle(nowhandle, "u");
                        break;
                    case 50:
                        KeyInputhandle(nowhandle, "v");
                        break;
                    case 51:
                        KeyInputhandle(nowhandle, "w");
                        break;
                    case 52:
                        KeyInputhandle(nowhandle, "x");
                        break;
                    case 53:
                        KeyInputhandle(nowhandle, "y");
                        break;
                    case 54:
                        KeyInputhandle(nowhandle, "z");
                        break;
                }
            }
        }
    }
}
