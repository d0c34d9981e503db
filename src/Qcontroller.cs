/*
 * Runs a timed quiz for one chapter and shows the whole class's progress on a shared board. Start
 * filters the chapter's question rows into AllQuestionTable and downloads their media; when the
 * download finishes, mediaDN_Finish wires up the inputs, logs the class members onto the board and
 * calls ShowQ. After that, each question moves through ShowQ, then CheckQ (from a choice button,
 * the text box or the timer), then NextQ or DidFinished. The score, points and per-question
 * answers go to GameGlobals and to the realtime database, and GetAllSans pulls the other students'
 * answers back onto the board. QuestionIndex, Qplaying, RemainCnt and AlrightEnd are shared across
 * these methods, so each method depends on the others having set them first.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Firebase.Database;
using Newtonsoft.Json;


using System.Xml;
using UnityEngine.Networking;

using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Fizzik;
using TMPro;


public class Qcontroller : MonoBehaviour
{
    /// <summary>
    /// Found in a parent object during Start; it must be set before mediaDn_ChapterDn and
    /// mediaDN_Finish run, because they use it to download media and load the member table.
    /// </summary>
    private csBookFilehandle _cb;

    public FollowTargetComponent FollowTarget;

    [Header("전체문제창")]
    public GameObject MainCanvas;
    [Header("상황표시줄")] public GameObject StatusPanel;

    [Header("상황표시줄")] public GameObject StatusBar;
    [Header("keyinputclass")]
    public csAndroidKeyReciever cakr;
    [Header("realtimebase")]
    public FirebaseRecordStore RealtimeDb;

    [Header("3회이상완료자")]
    public Text tb3cntinfo;
    /// <summary>
    /// Holds one row per question, using columns such as Que, Ans, Qtype, img, snd, vdo, QExplain,
    /// isChecked, SAns, O, X, step and idx; answers are written back into these rows so a revisited
    /// question can be shown as already answered.
    /// </summary>
    public DataTable AllQuestionTable;
    /// <summary>
    /// Zero-based row into AllQuestionTable; ShowQ and CheckQ clamp it into range before they read
    /// a row.
    /// </summary>
    public int QuestionIndex = 0;
    public GameObject objinput, subinput, go_Andkeyreciever;
    public csnavertts NaverTts;

    public Button ChoiceButton1, ChoiceButton2, ChoiceButton3, ChoiceButton4, ChoiceButton5;
    public scrcard m_card1, m_card2, m_card3, m_card4, m_card5, m_nextcard;
    public GameObject ChoiceLayer1, ChoiceLayer2, ChoiceLayer3, ChoiceLayer4, ChoiceLayer5;

    public Button btExit, btcheck;
    public ParticleSystem expo;
    public ParticleSystem expo2;

    public CircularTimer AnswerTimer;
    [Header("상태보여주기 텍스트")]
    public Text tbstatus, ScoreText, tbtotaltime;

    public Image fillimg;
    public GameObject CorrectImage, WrongImage;
    public InputField inputStuAns, testinput;

    /// <summary>
    /// Number of questions still to be answered; Start sets it to the row count and CheckQ lowers
    /// it by one per scored answer, and the quiz ends only when it reaches 0 on the last row.
    /// </summary>
    public int RemainCnt;

    [Header("결과창")]
    public GameObject Resultview;

    [Header("결과창list")]
    public GameObject Resultviewlist;

    public string StudentAnswer, m_nowAns, CurrentQuestion;
    public AudioClip ExplosionSnd;

    public AudioClip OkSound;

    private AudioSource ExplosionSource
    {
        get {
            return GetComponent<AudioSource>();
        }
    }

    private AudioSource OkSource
    {
        get
        {
            return GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// When 1 or more, CheckQ appends the question text instead of the answer to the main text
    /// after scoring.
    /// </summary>
    public int stepidx;
    [Header("메인카메라")]
    public Camera maincamera;

    public ShakeCamera shakecamera1;
    public GameObject loadingobj;

    [Header("오답모드")]
    public bool odabmodeOn = false;
    public GameObject myPrefab;
    public GameObject holder;

    [Header("CARD LIST")]
    public List<GameObject> cards = new();

    public scrcard anscard;
    public qsentense SentenceHandler;

    public QObjective ObjectHandler;
    public qword WordHandler;
    public QSubjective SubjectHandler;
    public QDictation DictionaryHandler;
    public Canvas maincv;
    int TotalQCnt;
    public Texture2D tDynamicTx;
    public WWW tLoad;
    public string images;
    public GameObject imgmain;
    public GameObject vdomain, vdopanel;
    public Text vdoText;
    public Image QuestionImage;
    /// <summary>
    /// Filled once from holder's children on the first Sortstudnet call and then reused, so each
    /// later sort reorders the same objects.
    /// </summary>
    private List<csAndroidKeyInput> LsSortPoint = new();
    private int myRank = 1;
    private Animator currentPanelAnimator;
    /// <summary>
    /// Qplaying is true from the moment a question is shown unanswered until CheckQ scores it;
    /// ptRecieved becomes true once the stored chapter points have been applied to the board,
    /// either from GameGlobals.dic_resultchapter or from the first GetAllSans read.
    /// </summary>
    public bool subbool, Qplaying, ptRecieved = false;

    public Text TvQmain;

    public ScrollRect tvqmainScrollRect;
    /// <summary>
    /// Points this user had already earned in this chapter, read from stored results; the score
    /// line and the value written to the database add it to GameGlobals.mem_Point_temp.
    /// </summary>
    public double getpt_record;
    public bool TotalTimeing_On = true;

    /// <summary>
    /// Set when the last question has been scored with nothing left; after that, any CheckQ call
    /// goes straight to DidFinished.
    /// </summary>
    public bool AlrightEnd;

    public FlexibleMusicManager MusicManager;

    /// <summary>
    /// Shows the loading object only when there are rows to load. For a null or empty table it
    /// returns before starting the download, so mediaDN_Finish, and with it the listeners and the
    /// first ShowQ, never runs.
    /// </summary>
    private void mediaDn_ChapterDn(DataTable dtchapter)
    {
        loadingobj.SetActive(dtchapter != null && dtchapter.Rows.Count > 0);
        if (dtchapter == null) return;
        if (dtchapter.Rows.Count == 0) return;
        _cb.cnavertts= NaverTts;
        StartCoroutine(_cb.mediaDn(GameGlobals.nbookcode, dtchapter, mediaDN_Finish));
    }

    /// <summary>
    /// Callback from _cb.mediaDn, called once per scene since Start runs once, so the listeners
    /// below are added only once.
    /// </summary>
    private void mediaDN_Finish(bool ok)
    {
        string tempstr;
        for (int i = 0; i < AllQuestionTable.Rows.Count; i++)
        {
            DataRow dtr = AllQuestionTable.Rows[i];
            tempstr = dtr["img"].ToString();
            // Keeps only the file name from a backslash path, for example a\b\c.png becomes c.png,
            // because ShowQ later joins it onto GameGlobals.bookmediaPath.
            if (tempstr.Contains("\\"))
            {
                dtr["img"] = tempstr.Split('\\')[tempstr.Split('\\').Length - 1];
            }
            tempstr = dtr["snd"].ToString();
            if (tempstr.Contains("\\"))
            {
                dtr["snd"] = tempstr.Split('\\')[tempstr.Split('\\').Length - 1];

            }
        }
        GameGlobals.TotalTime = 0;
        TotalTimeing_On = true;
        ChoiceButton1.onClick.AddListener(() =>
        {
            ButtonClicked(1);
        });
        ChoiceButton2.onClick.AddListener(() =>
        {
            ButtonClicked(2);
        });
        ChoiceButton3.onClick.AddListener(() =>
        {
            ButtonClicked(3);
        });
        ChoiceButton4.onClick.AddListener(() =>
        {
            ButtonClicked(4);
        });
        ChoiceButton5.onClick.AddListener(() =>
        {
            ButtonClicked(5);
        });
        cakr.currentFdb = RealtimeDb;
        // Sends whatever is typed in the test box to the board as a key input for a fixed id, then
        // refocuses the box so more input can follow.
        testinput.onEndEdit.AddListener(delegate { cakr.KeyInputhandle_Direct("demo1670", testinput.text); testinput.ActivateInputField(); });

        btcheck.onClick.AddListener(() =>
        {
            CheckQ(inputStuAns.text);
        });

        inputStuAns.onEndEdit.AddListener(delegate { LockInput(inputStuAns); });
        // When the countdown runs out, DidFinished either scores the open question or moves on.
        AnswerTimer.didFinishedTimerTime.AddListener(() => { DidFinished(); });


        if (GameGlobals.RoomName.Equals("")) GameGlobals.RoomName = "testroom";

        if (GameGlobals.mem_id.Equals("")) GameGlobals.mem_id = "demo0900";

        if (GameGlobals.Dtmembers == null)
        {
            GameGlobals.Dtmembers = _cb.LoadDTmembers();
        }
        else if (GameGlobals.Dtmembers.Rows.Count == 0)
        {
            GameGlobals.Dtmembers = _cb.LoadDTmembers();
        }
        // Logs every member of the current SClass onto the board; single quotes are doubled so the
        // class name stays inside the quoted DataTable filter.
        foreach (DataRow row in GameGlobals.Dtmembers.Select($"SClass = '{GameGlobals.SClass.Replace("'", "''")}'", "SClass ASC"))
        {
            Login_FromApp(row["mem_id"].ToString());
        }



        // Points already cached for this chapter are put on the board right away, and ptRecieved
        // is set so that GetAllSans does not read them again.
        if (GameGlobals.dic_resultchapter.Count > 0)
        {
            ptRecieved = true;
            foreach (KeyValuePair<string, double> item in GameGlobals.dic_resultchapter)
            {
                if (cakr.dicuser.ContainsKey(item.Key))
                {
                    cakr.dicuser[item.Key].getpt_record = item.Value;
                    cakr.dicuser[item.Key].refreshState();
                    if (item.Key.Equals(GameGlobals.mem_id))
                    {
                        getpt_record = item.Value;
                    }
                }
            }
        }
        // Runs asynchronously: any student who has a node under this chapter in the realtime
        // database but is not on the board yet gets logged in when the read returns, possibly
        // after ShowQ below has already run.
        StartCoroutine(RealtimeDb.ReadSClassChaper(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, (DataSnapshot outsnap) =>
        {
            foreach (var snapshot in outsnap.Children)
            {
                if (!cakr.dicuser.ContainsKey(snapshot.Key))
                {
                    Login_FromApp(snapshot.Key);
                }
            }
        }));

        RefreshState();
        Sortstudnet();


        // Scrolls the question text to the top before the first question is shown.
        tvqmainScrollRect.verticalNormalizedPosition = 1f;
        loadingobj.SetActive(false);
        ShowQ();
    }

    private void Start()
    {
        maincamera.transform.position = new Vector3(-511f, 447f, -440f);
        AlrightEnd = false;
        _cb = GetComponentInParent<csBookFilehandle>();
        cakr.nqcon = this;

        // The same threshold of three repeats makes OnlyOdab keep only previously wrong questions,
        // so this label shows when that mode can apply.
        if (GameGlobals.ChapterRepeatCnt >= 3)
        {
            tb3cntinfo.gameObject.SetActive(true);
        }
        else
        {
            tb3cntinfo.gameObject.SetActive(false);
        }

        // Must run before mediaDn_ChapterDn, which needs the filtered table; RemainCnt is taken
        // after the word rows have been duplicated, so every copy counts as one question.
        GetBookData_Read(GameGlobals.nbookcode, GameGlobals.nNameIndex);
        if (AllQuestionTable != null) RemainCnt = AllQuestionTable.Rows.Count;

        mediaDn_ChapterDn(AllQuestionTable);
    }

    /// <summary>
    /// Adds board entries for any students in the snapshot who are not on the board yet; a null
    /// snapshot is ignored.
    /// </summary>
    public void RefreshRoom(DataSnapshot outsnap)
    {
        Debug.Log("112");
        if (outsnap == null) return;
        foreach (var snapshot in outsnap.Children)
        {
            if (!cakr.dicuser.ContainsKey(snapshot.Key)) Login_FromApp(snapshot.Key);
        }
    }

    //direct로 접속해서 로그인 시켜줌
    private void Login_FromApp(string mem_id)
    {
        // Skips ids already on the board. Otherwise it takes a device object for the id, puts the
        // id into its key buffer and passes it through cakr.UserLoginCheck, the same path as a
        // login typed on a device.
        if (!cakr.dicuser.ContainsKey(mem_id))
        {
            GameObject go = cakr.GetDevice_go(mem_id);
            csAndroidKeyInput cki = go.GetComponent<csAndroidKeyInput>();
            cki.keyBuffer = mem_id;
            cakr.UserLoginCheck(cki);
        }
    }

    public void loadSence(string SceneName)
    {
        // Wrong-answer rows are saved locally only if there are any, and this happens before the
        // scene change starts.
        if (GameGlobals.co.Dt_OdabAll != null && GameGlobals.co.Dt_OdabAll.Rows.Count > 0)
        {
            GameGlobals.co.SaveOdab_Local(GameGlobals.nbookcode);
        }
        SceneManager.LoadSceneAsync(SceneName);
    }

    /// <summary>
    /// Grades every board entry against the current answer and fills the result list. It also
    /// restarts the timer at 15 seconds and blocks further key input through cakr.
    /// </summary>
    public void Allcheck()
    {
        cakr.AllkeyBlock();
        CmStartTimer(15);
        string OAns = "1";
        if (AllQuestionTable != null) OAns = AllQuestionTable.Rows[QuestionIndex]["Ans"].ToString();
        Dictionary<string, int> dic_selectcnt = new Dictionary<string, int>();
        string tempkeyBuffer;
        csAndroidKeyInput cki;
        foreach (var obj in cakr.dickb_cs)
        {
            cki = obj.Value;
            tempkeyBuffer = cki.keyBuffer;
            if (!dic_selectcnt.ContainsKey(tempkeyBuffer))
            {
                dic_selectcnt.Add(tempkeyBuffer, 1);
            }
            else
            {
                dic_selectcnt[tempkeyBuffer] = dic_selectcnt[tempkeyBuffer] + 1;
            }

            // An entry counts as correct if its non-blank buffer appears anywhere inside the
            // answer text, or if it is exactly "O". For answer "3", a buffer of "3" adds one to
            // score and sets state 1, while "2" sets state 2.
            if ((OAns.Contains(tempkeyBuffer) && !tempkeyBuffer.Trim().Equals("")) ||tempkeyBuffer.Trim().Equals("O"))
            {
                cki.score = cki.score + 1;
                cki.setstate(1);
            }
            else
            {
                cki.setstate(2);
            }
            cki.refreshState();
        }
        // Result items whose numeric title is greater than 4 are hidden, so only choices 1 to 4
        // stay visible; int.Parse requires every title to be a number.
        int seleccnt = 4;

        foreach (Transform obj in Resultviewlist.transform)
        {
            csresultitem ritem = obj.gameObject.GetComponent<csresultitem>();
            ritem.setCnt(cakr.dickb_cs.Count);

            if (ritem.tbtitle.text.Equals(OAns))
            {
                ritem.SetImg(true);
            }
            else
            {
                ritem.SetImg(false);
            }
            if (dic_selectcnt.ContainsKey(ritem.tbtitle.text))
            {
                ritem.setSelectCnt(dic_selectcnt[ritem.tbtitle.text]);
            }
            else
            {
                ritem.setSelectCnt(0);
            }
            if (seleccnt < int.Parse(ritem.tbtitle.text))
            {
                obj.gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Hides the video panel for a null or empty url; otherwise it plays the url in vdomain's
    /// VideoPlayer and shows the panel.
    /// </summary>
    public void GiFView(String url)
    {
        VideoPlayer vv = vdomain.GetComponent<VideoPlayer>();
        if (url == null)
        {
            vdopanel.SetActive(false);
            return;
        }


        if (url.Equals(""))
        {
            vdopanel.SetActive(false);
        }
        else
        {
            vv.url = url;
            vv.Play();
            vdopanel.SetActive(true);
        }



    }
    /// <summary>
    /// Resets the shared display for the row at QuestionIndex, then either hands the row to a type
    /// handler (Qtype 0 to 4) or draws it here, with video, image and sound from the media folder.
    /// </summary>
    public void ShowQ()
    {
        MusicManager.Stop();
        if (CorrectImage.activeSelf) CorrectImage.SetActive(false);
        if (WrongImage.activeSelf) WrongImage.SetActive(false);
        if (vdopanel.activeSelf) vdopanel.SetActive(false);
        if (imgmain.activeSelf) imgmain.SetActive(false);
        vdoText.text = "";
        if (AllQuestionTable == null)
        {
            return;
        }


        if (AllQuestionTable.Rows.Count <= 0)
        {
            return;
        }
        // Clamps an out-of-range index to the last row; PreQ relies on this when it wraps past the
        // first question.
        if (AllQuestionTable.Rows.Count <= QuestionIndex)
        {
            QuestionIndex = AllQuestionTable.Rows.Count - 1;
        }
        if (0 > QuestionIndex)
        {
            QuestionIndex = 0;
        }
        // Clears every student's input and state on the board so that answers from the previous
        // question are not shown.
        foreach (var pair in cakr.dicuser)
        {
            csAndroidKeyInput cki = pair.Value;
            cki.tbstuinput.text = "";
            cki.setstate(0);
        }
        FlipAllCard(false);


        DataRow dtr = AllQuestionTable.Rows[QuestionIndex];
        CurrentQuestion = dtr["Que"].ToString();
        m_nowAns = dtr["Ans"].ToString().Trim();

        switch (Convert.ToInt16(dtr["Qtype"]))
        {
            case 0:
                WordHandler.showq(ref dtr);
                break;
            case 1:
                SentenceHandler.showq(ref dtr);
                break;
            case 2:
                ObjectHandler.showq(ref dtr);
                break;
            case 3:
                ObjectHandler.showq(ref dtr);
                break;
            case 4:
                DictionaryHandler.showq(ref dtr);
                break;
            default:
                if (!objinput.activeSelf) objinput.SetActive(true);

                string vdo = dtr["vdo"].ToString();
                if (vdo == null)
                {
                    vdo = "";
                }

                if (vdo.Contains("mp4"))
                {
                    GiFView(vdo);
                }

                img_load(QuestionImage, GameGlobals.bookmediaPath + "/" + dtr["img"].ToString());
    
                PlaySnd(GameGlobals.bookmediaPath + "/" + dtr["snd"].ToString());

                // A row already marked isChecked is shown read-only: cards flipped, timer stopped,
                // this user's stored answer with the correct or wrong mark, and the other
                // students' answers fetched through GetAllSans.
                if (dtr["isChecked"].ToString().Equals("1"))
                {
                    FlipAllCard(true);
                    Qplaying = false;
                    AnswerTimer.StopTimer();

                    // Assumes this user has been logged onto the board, because dicuser is indexed
                    // directly by GameGlobals.mem_id.
                    csAndroidKeyInput mycki = cakr.dicuser[GameGlobals.mem_id];
                    mycki.tbstuinput.text = dtr["SAns"].ToString();
                    
                    if (dtr["O"].ToString().Equals("1"))
                    {
                        CorrectImage.SetActive(true);
                        mycki.setstate(1);
                    }
                    else
                    {
                        WrongImage.SetActive(true);
                        mycki.setstate(2);
                    }

                    TvQmain.text = CurrentQuestion + "\r\n" + dtr["Ans"].ToString() + "\r\n" + dtr["QExplain"].ToString() + "\r\n\r\n 제출 : " + dtr["SAns"].ToString();
                    GetAllSans();
                }
                else
                {
                    Qplaying = true;
                    // An unanswered question gets 15 seconds; if it has a sound file,
                    // AddMusicLength later adds the clip length.
                    CmStartTimer(15);

                    TvQmain.text = CurrentQuestion;
                }
                break;
        }
        // Keeps a fixed width of 900 and grows the height to fit the text, so the scroll view can
        // show long questions and explanations.
        TvQmain.rectTransform.sizeDelta = new Vector2(900, TvQmain.preferredHeight);
        RefreshState();
    }

    //화면의 점수나 진도보여주는 텍스트를 갱신한다.
    public void RefreshState()
    {
        // The percentage is recomputed only when at least one question has been played, which
        // avoids dividing by zero.
        if (GameGlobals.playQcnt > 0)
        {
            GameGlobals.per = (int)(GameGlobals.jumsu / GameGlobals.playQcnt * 100);
        }
        if (cakr.dicuser.ContainsKey(GameGlobals.mem_id))
        {
            cakr.SetScore(cakr.dicuser[GameGlobals.mem_id], System.Convert.ToInt32(GameGlobals.jumsu));
        }

        // Shows the score, the played count, the percentage and points, where points are this
        // session's points plus the stored chapter record.
        ScoreText.text = string.Format("{0}/{1}({2}%) {3}pt", GameGlobals.jumsu.ToString(), GameGlobals.playQcnt, GameGlobals.per.ToString(), GameGlobals.mem_Point_temp + getpt_record);
        DataRow dtr = AllQuestionTable.Rows[QuestionIndex];
        tbstatus.text = (QuestionIndex + 1) + "/" + AllQuestionTable.Rows.Count + "(남은문제:" + RemainCnt + ")";
        // Fill amount is QuestionIndex divided by the row count and is forced to 1 on the last
        // row; with 10 rows, index 4 gives 0.4 and index 9 gives 1.
        if (AllQuestionTable.Rows.Count > 0)
        {
            float value = (float)QuestionIndex;
            value = value / AllQuestionTable.Rows.Count;
            Debug.Log("채움량  = " + value);
            if ((QuestionIndex + 1) >= AllQuestionTable.Rows.Count)
            {
                value = 1f;
            }
            fillimg.fillAmount = value;
        }
    }

    /// <summary>
    /// Only loads sound files that exist on disk, and stops any playing music when the file is
    /// missing.
    /// </summary>
    public void PlaySnd(string SndFile)
    {
        if (File.Exists(SndFile))
        {
            StartCoroutine(MusicManager.LoadFile(SndFile));
            // Runs next to the load and lengthens the timer once the clip's length is known.
            StartCoroutine(AddMusicLength());
        }
        else
        {
            MusicManager.Stop();
        }
    }

    public void FlipAllCard(bool filpon)
    {
        m_card1.filpOn = filpon;
        m_card2.filpOn = filpon;
        m_card3.filpOn = filpon;
        m_card4.filpOn = filpon;
        m_card5.filpOn = filpon;
    }

    /// <summary>
    /// Scores one answer for the current question. A call made while no question is open just moves
    /// to the next one, so the same button or input both submits and advances.
    /// </summary>
    public void CheckQ(string StuAns)
    {
        if (AlrightEnd)
        {
            DidFinished();
            return;
        }
        // Counts a question as played only while it is still open, so repeated submits do not
        // raise playQcnt.
        if (Qplaying)
        {
            GameGlobals.playQcnt++;
        }
        MusicManager.Pause();
        AnswerTimer.StopTimer();
        if (AllQuestionTable.Rows.Count <= 0)
        {
            return;
        }
        if (AllQuestionTable.Rows.Count <= QuestionIndex)
        {
            QuestionIndex = AllQuestionTable.Rows.Count - 1;
        }
        if (0 > QuestionIndex)
        {
            QuestionIndex = 0;
        }
        if (!Qplaying)
        {
            NextQ();
            return;
        }
        if (!Qplaying)
        {
            if (subbool)
            {
                inputStuAns.text = "";
                inputStuAns.Select();
                inputStuAns.ActivateInputField();

            }
            return;
        }
        // 선택버튼 애니메이션 시작할 타이밍

        FlipAllCard(true);


        DataRow dtr = AllQuestionTable.Rows[QuestionIndex];

        // Sentence (1) and dictation (4) questions are scored entirely by their handlers; all
        // other types are scored below, with word questions (0) first passing through
        // WordHandler.Check.
        switch (Convert.ToInt16(dtr["Qtype"]))
        {
            case 1:
                SentenceHandler.checkq(ref dtr, ref StuAns);
                break;
            case 4:
                DictionaryHandler.checkq(ref dtr, ref StuAns);
                break;
            default:
                if (Convert.ToInt16(dtr["Qtype"]) == 0)
                {
                    WordHandler.Check(ref dtr);
                }
                // On every question but the last, a 5-second timer starts; when it ends,
                // DidFinished moves on to the next question.
                if ((QuestionIndex + 1 != AllQuestionTable.Rows.Count))
                {
                    CmStartTimer(5);
                }
                Debug.Log("학생정답" + StuAns);

                Qplaying = false;
                RemainCnt--;
                if (stepidx >= 1)
                {
                    TvQmain.text += "\r\n" + dtr["Que"].ToString() + "\r\n" + dtr["QExplain"].ToString();

                }
                else
                {
                    TvQmain.text += "\r\n" + dtr["Ans"].ToString() + "\r\n" + dtr["QExplain"].ToString();

                }
                GetAllSans();
                TvQmain.rectTransform.sizeDelta = new Vector2(900, TvQmain.preferredHeight);
                if (Convert.ToInt16(dtr["Qtype"]) != 1)
                {
                    dtr["isChecked"] = "1";
                }

                // The submitted answer is stored in the row so that ShowQ can show it again if
                // this question is revisited.
                dtr["SAns"] = StuAns;
                // 여기서 정답인지 오답인지 판단해야 한다. 
                if (m_nowAns.Equals(StuAns) && !StuAns.Trim().Equals(""))
                {
                    Explode2();
                    GameGlobals.jumsu++;
                    GameGlobals.mem_Point_temp += 10;
                    dtr["O"] = "1";
                    CorrectImage.SetActive(true);
                    GameGlobals.co.Del_Odab(ref dtr);
                    cakr.dicuser[GameGlobals.mem_id].setstate(1);
                    cakr.dicuser[GameGlobals.mem_id].getpt += 10;
                    RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionIndex,"O");

                }
                else
                {
                    Explode();
                    dtr["X"] = "1";
                    GameGlobals.mem_Point_temp -= 30;
                    WrongImage.SetActive(true);
                    GameGlobals.co.Reg_Odab(ref dtr);

                    cakr.dicuser[GameGlobals.mem_id].setstate(2);
                    cakr.dicuser[GameGlobals.mem_id].getpt -= 30;
                    RealtimeDb.InputSans(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.mem_id, QuestionIndex,"X");
                }
                // Only after the stored points are known are new totals written, so the database
                // is never overwritten with values based on a record of zero. One update writes
                // the chapter total (session points plus chapter record) and the member total
                // (session points plus mem_Point).
                if (ptRecieved)
                {

                    string memIdPath = $"/{GameGlobals.SchooTopID}/{GameGlobals.SClass}/{GameGlobals.nbookcode}/{GameGlobals.nNameIndex}/{GameGlobals.mem_id}/getpt";
                    Dictionary<string, object> resultPath = new Dictionary<string, object>();
                    resultPath[memIdPath] = GameGlobals.mem_Point_temp + getpt_record;
                    memIdPath = $"/{GameGlobals.SchooTopID}/members/{GameGlobals.mem_id}";
                    resultPath[memIdPath] = GameGlobals.mem_Point_temp + GameGlobals.mem_Point;
                    
                    RealtimeDb.KeyUpdate(resultPath, (bool outokbool) => {
                        Debug.Log("업데이트 기록 됨" + outokbool.ToString());
                    });
                }

                cakr.dicuser[GameGlobals.mem_id].refreshState();
                if (subbool)
                {
                    inputStuAns.text = "";
                    inputStuAns.Select();
                    inputStuAns.ActivateInputField();
                }
                // The quiz ends only when the last row is scored and no questions remain; scoring
                // the last row while earlier ones are still open does not end it.
                if ((QuestionIndex + 1 == AllQuestionTable.Rows.Count) && (RemainCnt == 0))
                {
                    AlrightEnd = true;

                    RefreshState();
                    DidFinished();
                }
                break;
        }
        RefreshState();
        Sortstudnet();
    }

    /// <summary>
    /// Ranks the board by points and reorders the entries on screen; myRank is then used in the
    /// final report.
    /// </summary>
    public void Sortstudnet()
    {
        if (LsSortPoint.Count == 0)
        {
            csAndroidKeyInput cso;
            foreach (Transform child in holder.transform)
            {
                cso = child.GetComponent<csAndroidKeyInput>();
                LsSortPoint.Add(cso);
            }
        }
        Debug.Log("순위정렬중이다.");
        Sort_ResultChapter(LsSortPoint);
    }

    string Sort_ResultChapter(List<csAndroidKeyInput> keyinputs)
    {
        // Sorts in descending order of getpt plus getpt_record, so the entry with the most points
        // gets sibling index 0 and myRank is its 1-based position. The returned string is always
        // empty.
        keyinputs.Sort((A, B) => (B.getpt + (B.getpt_record)).CompareTo((A.getpt + (A.getpt_record))));

        string strout = "";
        for (int i = 0; i < keyinputs.Count; i++)
        {
            keyinputs[i].gameObject.transform.SetSiblingIndex(i);
            if (GameGlobals.mem_id.Equals(keyinputs[i].mem_id))
            {
                myRank = i + 1;
                Debug.Log("나의 순위 " + keyinputs[i].mem_id + ": " + myRank);
            }
        }
        return strout;
    }

    /// <summary>
    /// Wraps from the last question back to the first.
    /// </summary>
    public void NextQ()
    {
        QuestionIndex++;
        if (QuestionIndex >= AllQuestionTable.Rows.Count)
        {
            QuestionIndex = 0;
        }
        Debug.Log("Qidx = " + QuestionIndex);
        ShowQ();
    }

    /// <summary>
    /// Wrapping below zero sets the index to the row count, and ShowQ then clamps it to the last
    /// row.
    /// </summary>
    public void PreQ()
    {
        QuestionIndex--;
        if (QuestionIndex < 0)
        {
            QuestionIndex = AllQuestionTable.Rows.Count;
        }
        Debug.Log("Qidx = " + QuestionIndex);
        ShowQ();
    }

    /// <summary>
    /// Hides the image control when no sprite could be made, so a missing file leaves no empty
    /// frame.
    /// </summary>
    public void img_load(Image imgcontrol, string imgpath)
    {
        Sprite sp = img_Getsprite(imgpath);
        imgcontrol.sprite = sp;

        if (sp != null)
        {
            imgcontrol.gameObject.SetActive(true);
        }
        else
        {
            imgcontrol.gameObject.SetActive(false);
        }
    }

    public void img_Set(Image imgcontrol, Sprite sp)
    {
        imgcontrol.sprite = sp;
        if (sp != null)
        {
            imgcontrol.gameObject.SetActive(true);
        }
        else
        {
            imgcontrol.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing for an empty statement or when no user is logged in; otherwise it runs the
    /// statement through postRecordset and only logs when it is done.
    /// </summary>
    public void ShotPoint(string shotsql)
    {
        if (shotsql.Equals("")) return;
        if (!GameGlobals.logined) return;
        var CSS = new postRecordset(clsall.enum_Serveriplist.mssql, "imtmssql");
        StartCoroutine(CSS.OpenSql(shotsql, (dtresult) =>
        {
            Debug.Log("포인트 보내기 완수");
        }));
    }

    /// <summary>
    /// Returns an empty string for an empty id, which ShotPoint then ignores. For example, ("s1",
    /// 10, 5) gives UPDATE _members_ SET mem_Point = mem_Point + 10, mem_OnPoint = mem_OnPoint + 5
    /// Where mem_id= 's1'; and single quotes in the id are doubled.
    /// </summary>
    public string GetSql_memPoint(string StudentID, double PlusPoint, double PlusOnPoint)
    {
        string psql = "";
        if (StudentID == "") return psql;
        psql = string.Format(@"UPDATE _members_ SET mem_Point = mem_Point + {0}, mem_OnPoint = mem_OnPoint + {1} Where mem_id= '{2}';", PlusPoint, PlusOnPoint, StudentID?.Replace("'", "''"));
        return psql;
    }

    /// <summary>
    /// Returns null if the file does not exist; otherwise it loads the file into a DXT1 texture
    /// sized from the download and makes a sprite that covers the whole texture, with a center
    /// pivot and 100 pixels per unit.
    /// </summary>
    public Sprite img_Getsprite(string imgpath)
    {
        if (File.Exists(imgpath))
        {
            var download = new WWW("file://" + imgpath);
            var texture = new Texture2D(download.texture.width, download.texture.height, TextureFormat.DXT1, false);

            download.LoadImageIntoTexture(texture);
            Rect rect = new Rect(0, 0, texture.width, texture.height);
            Sprite img = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100.0f);
            download.Dispose();
            download = null;

            return img;
        }
        else
        {
            return null;
        }
    }

    private void particaleoff()
    {
        if (CorrectImage.activeSelf) CorrectImage.SetActive(false);
        if (WrongImage.activeSelf) WrongImage.SetActive(false);
    }

    // 퀴즈가 끝났는지체크한후에 +1을 한다.
    public void DidFinished()
    {
        if ((QuestionIndex + 1) == AllQuestionTable.Rows.Count)
        {

            // Clears every board state before the main canvas is hidden and the report panel
            // appears.
            foreach (var item in cakr.dickb_cs)
            {
                item.Value.setstate(0);
            }

            TotalTimeing_On = false;

            // 일단 스티터스 패널만 활성화 시킵니다
            
            StatusPanel.SetActive(true);

            MainCanvas.SetActive(false);

            currentPanelAnimator = StatusPanel.GetComponent<Animator>();
            crReportWindows cRW = StatusPanel.GetComponent<crReportWindows>();

            // Ranks again first, so the report shows the final position.
            Sortstudnet();

            cRW.SetText($"{ScoreText.text}", $"{tbtotaltime.text}", $"{myRank}위 전체 {GameGlobals.ClassStuCount}명", "");
            particaleoff();
            currentPanelAnimator.Play("PL Panel In");



            // The percentage is registered through GameGlobals.co, and its return value is saved
            // to the realtime database along with the score.
            var temppnumber = GameGlobals.co.Reg_NameindexPer(GameGlobals.nNameIndex, GameGlobals.per);
            RealtimeDb.SaveNameIndex_result(GameGlobals.nbookcode, GameGlobals.nNameIndex, GameGlobals.per, temppnumber, GameGlobals.jumsu);
            return;
        }

        if (Qplaying)
        {
            // Time ran out with no answer, so a fixed placeholder string is scored through CheckQ
            // like any typed answer, usually as wrong.
            CheckQ("정답을 입력하지 않았습니다.");
        }
        else
        {
            QuestionIndex++;
            ShowQ();
        }
    }

    /// <summary>
    /// Waits while the music is loading, checking at most 20 times 0.5 seconds apart, which is
    /// about 10 seconds. If loading finished and the question is still open, it adds the clip
    /// length to the timer, so a 15-second question with a 7-second clip gets 22 seconds.
    /// </summary>
    private IEnumerator AddMusicLength()
    {
        int outcnt = 0;
        while (MusicManager.nowLoading && outcnt < 20)
        {
            outcnt++;
            yield return new WaitForSeconds(0.5f);
        }

        if (!MusicManager.nowLoading)
        {
            if (Qplaying)
            {
                AnswerTimer.duration = AnswerTimer.duration + FlexibleMusicManager.instance.LengthInSeconds();
            }
        }
    }

    /// <summary>
    /// Restarts the countdown with a new length; stopping first means a running timer is replaced
    /// instead of being added to.
    /// </summary>
    public void CmStartTimer(int Sec)
    {
        AnswerTimer.StopTimer();
        AnswerTimer.duration = Sec;
        AnswerTimer.StartTimer();
    }

    /// <summary>
    /// The wrong-answer effect: a sound, a particle burst and a camera shake. Both sound properties
    /// return the same AudioSource, and PlayOneShot lets the clips overlap.
    /// </summary>
    public void Explode()
    {
        ExplosionSource.PlayOneShot(ExplosionSnd);
        expo.Play();
        shakecamera1.ShakeStart();
    }

    public void Explode2()
    {
        OkSource.PlayOneShot(OkSound);
        expo2.Play();
    }

    /// <summary>
    /// Reads the chapter node for the whole class asynchronously. It applies the stored points
    /// once, then, if the current question is already answered, copies each other student's answer
    /// for it onto the board.
    /// </summary>
    public void GetAllSans()
    {
        StartCoroutine(RealtimeDb.ReadSClassChaper(GameGlobals.SchooTopID, GameGlobals.SClass, GameGlobals.nbookcode, GameGlobals.nNameIndex, (DataSnapshot outsnap) =>
        {
            string tempstr;
            string OAns = "";
            if (AllQuestionTable != null) OAns = AllQuestionTable.Rows[QuestionIndex]["Ans"].ToString();
            int resultSS;
            // The flag is captured before the loop, so every child in this one read gets its
            // points even though ptRecieved becomes true on the first child.
            bool readpt = !ptRecieved; //모든 학생의 기록 점수를 한번에 읽는다
            foreach (var snapshot in outsnap.Children)
            {
                if (readpt)
                {
                    ptRecieved = true;
                    tempstr = snapshot.Child("getpt").Value?.ToString();
                    if (tempstr == null) tempstr = "0";
                    // A stored value is applied only when the board still shows 0 and the values
                    // differ, so points already on the board are not replaced. Every key in the
                    // snapshot must already be in dicuser.
                    if (cakr.dicuser[snapshot.Key].getpt_record != Convert.ToDouble(tempstr) && cakr.dicuser[snapshot.Key].getpt_record == 0) //db와 보드의정보가 다르고, 보드가 다시 그려지지 않은 경우
                    {
                        cakr.dicuser[snapshot.Key].getpt_record = Convert.ToDouble(tempstr);
                        cakr.dicuser[snapshot.Key].refreshState();
                        if (snapshot.Key.Equals(GameGlobals.mem_id))
                        {
                            getpt_record = cakr.dicuser[snapshot.Key].getpt_record;
                        }
                    }
                }
                //풀었을 때만, 이걸 진행 한다
                if (!Qplaying)
                {
                    if (!snapshot.Key.Equals(GameGlobals.mem_id)) //나 이외 사용자
                    {
                        // Each student's answers are stored under sans, keyed by question index.
                        tempstr = snapshot.Child("sans").Child(QuestionIndex.ToString()).Value?.ToString();

                        if (tempstr != null)
                            cakr.KeyInputhandle_Direct(snapshot.Key, tempstr);

                        // "O" and "X" are scores already given by that student's own app; any
                        // other value is compared to the current answer text. An "O" also adds one
                        // to the score text on the board.
                        if (tempstr != null)
                            if (tempstr.Equals("O"))
                            {
                                resultSS = Convert.ToInt32(cakr.dicuser[snapshot.Key].tb_score.text);
                                cakr.dicuser[snapshot.Key].tb_score.text = (resultSS + 1).ToString();
                                cakr.dicuser[snapshot.Key].setstate(1);
                            }
                            else if (tempstr.Equals("X"))
                            {
                                cakr.dicuser[snapshot.Key].setstate(2);
                            }
                            else if (OAns.Equals(tempstr))
                            {
                                cakr.dicuser[snapshot.Key].setstate(1);
                            }
                            else
                            {
                                cakr.dicuser[snapshot.Key].setstate(2);
                            }
                    }
                }
            }
        }));
    }

    /// <summary>
    /// Records the pressed number as this user's key input on the board first, then scores it only
    /// if the question is still open.
    /// </summary>
    public void ButtonClicked(int buttonNo)
    {
        cakr.KeyInputhandle_Direct(GameGlobals.mem_id, buttonNo.ToString());
        csAndroidKeyInput cs = cakr.dickb_cs[GameGlobals.mem_id];
        Debug.Log("Button clicked = " + buttonNo);
        if (Qplaying)
        {
            CheckQ(buttonNo.ToString());
        }
    }


    bool NoCheck = false;

    // 메인답안창 입력이 완료되면 실행되는 부분
    private void LockInput(InputField input)
    {
        if (input.text.Length > 0)
        {
            CheckQ(input.text);
            Debug.Log("Text has been entered");
        }
        else if (input.text.Length == 0)
        {
            if (NoCheck == false)
            {
                NextQ();
            }

            Debug.Log("Main Input Empty");
        }
        NoCheck = false;
    }

    /// <summary>
    /// Turns inline options into a numbered list and sets m_nowAns to the option's position. The
    /// text must contain !! to mark the answer and { to separate options, and a full-width brace is
    /// treated as {. With StopRandom true, "Q{red{!!blue{green" becomes Q followed by ①red, ②blue,
    /// ③green, with m_nowAns "2".
    /// </summary>
    public string RandomQuestion(string txttemp, bool StopRandom = false)
    {
        if (!txttemp.Contains("!!"))
        {
            return txttemp;
        }
        txttemp = txttemp.Replace("｛", "{");
        if (!txttemp.Contains("{"))
        {
            return txttemp;
        }

        string[] arrtemp = txttemp.Split('{');
        string outstr = arrtemp[0];
        var objarr = arrtemp.Skip(1).ToArray();

        string circles = "0①②③④⑤⑥⑦⑧⑨";
        string Cstr = "";

        if (!StopRandom)
        {
            
            // Sorts by a random integer key; because OrderBy is stable, options that draw the same
            // key keep their original order.
            objarr = objarr.OrderBy(x => UnityEngine.Random.Range(0, arrtemp.Length)).ToArray();
        }

        m_nowAns = "1";
        for (int i = 0; i < objarr.Length; i++)
        {
            if (i < 10)
            {
                // The label comes from position i+1 in circles, so the first option gets the
                // character after the leading 0.
                Cstr = circles.Substring(i + 1, 1);
            }
            if (objarr[i].Contains("!!"))
            {
                m_nowAns = (i + 1).ToString();
                objarr[i] = objarr[i].Replace("!!", "");
            }

            outstr = outstr + "\r\n" + Cstr + objarr[i].Trim();
        }
        return outstr;
    }

    /// <summary>
    /// While timing is on, the elapsed time keeps counting across frames and is shown as
    /// minutes:seconds, so 125.4 seconds shows as 02:05.
    /// </summary>
    private void Update()
    {
        if (TotalTimeing_On)
        {
            GameGlobals.TotalTime += Time.deltaTime;
            tbtotaltime.text = string.Format("{0:00}:{1:00}", Math.Truncate(GameGlobals.TotalTime / 60), Math.Truncate(GameGlobals.TotalTime % 60));
        }
    }

    /// <summary>
    /// Loads the XML file qa.x from the root path into a DataSet and shows the Que value from the
    /// first row of the first table; XmlResolver is set to null so external references are not
    /// resolved.
    /// </summary>
    private void TextRead()
    {
        DataTable tb;
        DataSet ds = new DataSet();
        XmlTextReader OJreader = new XmlTextReader(new FileStream(string.Format("{0}/{1}", GameGlobals.RootPath, "qa.x"), FileMode.Open));
        OJreader.XmlResolver = null;
        ds.ReadXml(OJreader);
        OJreader.Close();
        if (ds.Tables.Count > 0)
        {
            tb = ds.Tables[0];
            TvQmain.text = tb.Rows[0]["Que"].ToString();
        }
    }

    /// <summary>
    /// Reads the whole file through a DES decrypting stream, using the ASCII bytes of the key
    /// string as the key and returning the decrypted text.
    /// </summary>
    private string DecryptString(string sInputFilename, string sKey)
    {
        DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
        //입력받은 key를 byte배열로 변경
        DES.Key = ASCIIEncoding.ASCII.GetBytes(sKey);
        //IV도 key와 같은 값으로 설정
        DES.IV = ASCIIEncoding.ASCII.GetBytes(sKey);

        //입력받은 파일경로 문자열을 기반으로
        //파일스트림 생성
        FileStream fsread = new FileStream(sInputFilename,
            FileMode.Open, FileAccess.Read);

        //DES Service Provider로 
        //복호화 Transform생성
        ICryptoTransform desdecrypt = DES.CreateDecryptor();
        //CryptoStreamMode를 Read로 설정해서
        //파일을 읽을 때 복호화 transform을 진행하는 
        //crypostream 생성
        CryptoStream cryptostreamDecr = new CryptoStream(fsread,
            desdecrypt,
            CryptoStreamMode.Read);

        //stream 리더 생성해서 복호화된 문자열데이터 읽기
        StreamReader Reader = new StreamReader(cryptostreamDecr);

        return Reader.ReadToEnd();
    }

    /// <summary>
    /// Downloads one page and, if there is no network or HTTP error, writes its text to
    /// RootPath/file_name.qx; on an error it only logs.
    /// </summary>
    private IEnumerator GetText1(string file_name)
    {
        string uri = "http://203.0.113.10/youtube.html";
        TvQmain.text = "1818";
        using (UnityWebRequest www = UnityWebRequest.Get(uri))
        {
            yield return www.Send();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                System.IO.File.WriteAllText(string.Format("{0}/{1}.qx", GameGlobals.RootPath, file_name), www.downloadHandler.text);
            }
        }
    }

    /// <summary>
    /// Appends a copy of every source row to the target table, copying values through ItemArray, so
    /// later changes to the source rows do not affect the target.
    /// </summary>
    public void importDt(ref DataTable ScDt, ref DataTable TaDt)
    {
        DataRow dr;
        for (int i = 0; i <= ScDt.Rows.Count - 1; i++)
        {
            dr = TaDt.NewRow();
            dr.ItemArray = ScDt.Rows[i].ItemArray;
            TaDt.Rows.Add(dr);
        }
    }

    // 오답만 남긴다
    private DataTable OnlyOdab(DataTable dtsource)
    {
        if (!(GameGlobals.ChapterRepeatCnt >= 3) || GameGlobals.co.dic_odab == null) return dtsource;

        DataRow dtr;

        for (int i = dtsource.Rows.Count - 1; i >= 0; i--)
        {
            dtr = dtsource.Rows[i];
     
            if (!GameGlobals.co.dic_odab.ContainsKey(Convert.ToDouble(dtr["idx"])))
            {
                dtsource.Rows.RemoveAt(i);
            }
        }

        return dtsource;
    }

    /// <summary>
    /// Builds AllQuestionTable from the rows of GameGlobals.dtQAll for this chapter. Nothing is
    /// built when the book code is not positive or there is no source data, which leaves
    /// AllQuestionTable null.
    /// </summary>
    private void GetBookData_Read(double getBookcode, string chapterName)
    {
        if (GameGlobals.nbookcode <= 0)
            return;
        if (GameGlobals.dtQAll == null)
            return;
        if (GameGlobals.dtQAll.Rows.Count <= 0)
            return;

        DataView temp = new DataView(GameGlobals.dtQAll);
        temp.RowFilter = $"NameIndex ='{chapterName.Replace("'", "''")}'";
        AllQuestionTable = temp.ToTable();

        AllQuestionTable = OnlyOdab(AllQuestionTable);
        // If wrong-answer filtering leaves nothing, a new copy of the full chapter is used
        // instead; this works because each ToTable call makes a separate table.
        if (AllQuestionTable.Rows.Count == 0) AllQuestionTable = temp.ToTable();

        bool wordon = false;
        bool senton = false;
        bool dicon = false;

        for (int i = 0; i < AllQuestionTable.Rows.Count; i++)
        {
            DataRow dtr = AllQuestionTable.Rows[i];
            // Underline tags are turned into rich-text color, italic and bold, and the O, X and
            // step columns are reset for a new run.
            dtr["Que"] = dtr["Que"].ToString().Replace("<u>", "<color=green><i><b>")
                .Replace("</u>", "</b></i></color>");
            
            dtr["O"] = 0;
            dtr["X"] = 0;
            dtr["step"] = 0;
            switch (Convert.ToInt16(dtr["Qtype"]))
            {
                case 0:
                    wordon = true;
                    break;
                case 1:
                    SentenceHandler.makechunk(ref dtr);
                    senton = true;
                    break;
                case 4:
                    DictionaryHandler.makechunk(ref dtr);
                    dicon = true;
                    break;
            }
        }

        if (senton)
        {
            // The total number of chunks for each handler is the sum of stepcnt over its rows;
            // makechunk above must run first.
            SentenceHandler.ChunkCnt = Convert.ToInt16(AllQuestionTable.Compute("Sum(stepcnt)", "Qtype = 1"));
        }

        if (dicon)
        {
            DictionaryHandler.ChunkCnt = Convert.ToInt16(AllQuestionTable.Compute("Sum(stepcnt)", "Qtype = 4"));
        }

        // Word questions are appended four more times, with step set to 1 through 4, while the
        // original rows keep step 0. A chapter with 3 word rows and 2 other rows grows from 5 to
        // 17 rows.
        if (wordon)
        {
            DataTable dtTemp = new DataView(AllQuestionTable, "Qtype = 0", "", DataViewRowState.CurrentRows).ToTable();
            //1단계
            foreach (DataRow dr in dtTemp.Rows)
            {
                dr["step"] = 1;
            }
            importDt(ref dtTemp, ref AllQuestionTable);

            //2단계
            foreach (DataRow dr in dtTemp.Rows)
            {
                dr["step"] = 2;
            }
            importDt(ref dtTemp, ref AllQuestionTable);

            //3단계
            foreach (DataRow dr in dtTemp.Rows)
            {
                dr["step"] = 3;
            }
            importDt(ref dtTemp, ref AllQuestionTable);

            //4단계
            foreach (DataRow dr in dtTemp.Rows)
            {
                dr["step"] = 4;
            }
            importDt(ref dtTemp, ref AllQuestionTable);

        }
        Debug.Log("챕터 네임= " + chapterName + " 개수 : " + AllQuestionTable.Rows.Count);
    }

    /// <summary>
    /// Toggles the result window and recomputes the tallies each time it opens.
    /// </summary>
    public void showresultview()
    {
        if (Resultview.active)
        {
            Resultview.SetActive(false);
        }
        else
        {
            Resultview.SetActive(true);
            Allcheck();
        }
    }

    public void GetFbStorage()
    {
        new csimt();
    }
}
