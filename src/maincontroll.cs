/*
 * Builds the main menu for a logged-in student: book lists, the student's plan, classroom books,
 * battle rooms, rankings and a monthly chart, and opens a chapter window for a chosen book. Most
 * data comes from SQL queries run through postRecordset coroutines, plus Firebase snapshots read
 * through rb; every result arrives later in a callback that fills UI lists or GameGlobals. Start
 * drives the order: it first sends any pending score from the last quiz, then starts the reads and
 * rebuilds the member dictionaries. The chapter window is opened by showModalWindows, which starts
 * polling coroutines and then the book file read; results flow on to result_chaper and
 * Result_Allview. GameGlobals is the shared state between these callbacks and the quiz scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ChartsAndGraphs3D;

using System.Text;
using System.Linq;
using System;
using System.Data;
using System.IO;
public class maincontroll : MonoBehaviour {
    /// <summary>
    /// Supplies the Firebase snapshots for class books, room lists and per-chapter class results.
    /// </summary>
    [Header("realtimebase")]
    public FirebaseRecordStore rb;


    public GameObject mainpanel;
    public GameObject modalbox;
    public GameObject ani_loading;


    public GameObject resultmagnify;
    public Button btbookload;
    public GameObject Itmx_vb;
   public GameObject Itmx_Chapter;
    public Transform lb_Splan;
    public Transform lb_ClassBook;
    public Transform lb_BooksList;

    /// <summary>
    /// Maps mem_id to mem_name so ranking lines can show names; filled once in Start from
    /// GameGlobals.Dtmembers.
    /// </summary>
    Dictionary<string, string> dickorname = new Dictionary<string, string>();

    /// <summary>
    /// File helper that reads, saves and encrypts book and member data; taken from a parent object
    /// in Start, and Loadbooks may create one earlier if it is still null.
    /// </summary>
    csBookFilehandle cb;
    public Text tbName;
    public Animator MdWin;
    public Transform lb_SubChapter;
    public ScrollRect sbrect;
    public Transform lb_room;
    public GameObject Itmx_room;
    public Text NowClasslabel;
    [SerializeField]
    private Sprite word;
    [SerializeField]
    private Sprite listening;
    [SerializeField]
    private Sprite grammar;
    [SerializeField]
    private Sprite schoolbooks;
    [SerializeField]
    private Sprite bestfriend;
    [SerializeField]
    private Sprite storybooksp;
    [SerializeField]
    private Sprite spblackbook;
    [SerializeField]
    private Text tbRankMonth;
    [SerializeField]
    private Text tbRankToday;
    public LineChart LChart;
    /// <summary>
    /// Distinct SClass values seen in the member table, in first-seen order, shown by
    /// ShowClassList.
    /// </summary>
    ArrayList ClassList = new ArrayList();

    /// <summary>
    /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
    /// a''b; null passes through as null.
    /// </summary>
    static string SqlText(string value)
    {
        return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// Fills LChart with 31 daily totals of OCnt for the current user, oldest day first.
    /// </summary>
    public void GetMonthResult()
    {
        // The chart keeps its values between calls, so it is filled only once.
        if (LChart.StaticValues.Count > 0) return;

        string Qtxt = "SELECT DATE_FORMAT(Ctime, '%Y-%m-%d') as cdate ,  SUM(OCnt) AS o , SUM(studytime) AS stime , SUM(TCnt) AS tcnt , SUM(getpoint) AS getpt   from result Where userid = '{0}' and (ctime between '{1}' and '{2}')  GROUP BY DATE(ctime) order by idx DESC; ";
        // The query covers one month back up to tomorrow, so rows from today are included.
        string sql = string.Format(Qtxt, SqlText(GameGlobals.mem_id), System.DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd"), System.DateTime.Now.AddDays(1).ToString("yyyy-MM-dd"));

        postRecordset pbsp = new postRecordset(clsall.enum_Serveriplist.s219, "userstore");
        StartCoroutine(pbsp.OpenSql(sql, (System.Data.DataTable dtresult) =>
        {

            if (dtresult != null)
            {
                if (dtresult.Rows.Count > 0)
                {
                    Dictionary<string, float> d = new Dictionary<string, float>();

                    // Starts 30 days back; 31 steps give every day from then through today, each
                    // set to 0 so days without results plot as zero.
                    DateTime dd = System.DateTime.Now.AddDays(-30);

                    for (int i = 0; i < 31; i++)
                    {
                        d[dd.ToString("yyyy-MM-dd")] = 0f;
                        dd = dd.AddDays(1);
                    }

                    for (int i = 0; i < dtresult.Rows.Count; i++)
                    {
                        DataRow row = dtresult.Rows[i];
                        // A returned day replaces its zero; a row whose date falls outside the 31
                        // keys is stored but never plotted.
                        d[row["cdate"].ToString()] = Convert.ToSingle(row["o"] ?? "0");
                    }

                    // Walks the same 31 days again so values are added in date order, not in the
                    // query's DESC order.
                    dd = System.DateTime.Now.AddDays(-30);
                    for (int i = 0; i < 31; i++)
                    {
                        LChart.AddValue(d[dd.ToString("yyyy-MM-dd")]);
                        dd = dd.AddDays(1);

                    }


                }
            }
        }));
    }



    public void magnishow(bool onShow)
    {
        resultmagnify.SetActive(onShow);
    }
    /// <summary>
    /// Replaces the chapter list with one item per class name and shows the modal; each item's
    /// click goes through addChapterItem's handler, which loads the quiz scene with the class name
    /// as NameIndex.
    /// </summary>
    public void ShowClassList()
    {
        mainpanel.SetActive(false);
        foreach (Transform child in lb_SubChapter.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        
        foreach(string s in ClassList)
        {
            addChapterItem(s, "", s,0,0);
        }
       
        modalbox.SetActive(true);
        MdWin.Play("Modal Window In");

        // Scrolls the list to the top and hides the loading animation after one second.
        StartCoroutine(WaitForIt());
    }
    public void MainPanelShow()
    {
        mainpanel.SetActive(true);
        modalbox.SetActive(false);
    }

    #region 반단위교실점수
   /// <summary>
   /// Rebuilds the class-book buttons from the Firebase children for this school and class.
   /// </summary>
   public  void Refresh_RoomUsedBooks()
    {
        StartCoroutine(rb.ReadSClassBook(GameGlobals.SchooTopID, GameGlobals.SClass, (outsnap) =>
        {
            foreach (Transform child in lb_ClassBook.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            foreach (Firebase.Database.DataSnapshot snapshot in outsnap.Children)
            {
                double code;
                // Only keys that parse as numbers become books, and the key is used as both title
                // and book code.
                if (double.TryParse(snapshot.Key, out code)) addBookBt(snapshot.Key, "교재코드명", code);
            }
        }));
    }

    /// <summary>
    /// Rebuilds the room list; each Firebase child is a room, with its member count taken from the
    /// children under sans.
    /// </summary>
    public void Refreshroombattle()
    {
        StartCoroutine(rb.ReadRoomList(GameGlobals.SchooTopID, (outsnap) =>
        {
            foreach (Transform child in lb_room.transform)
            {
                GameObject.Destroy(child.gameObject);
            }
            foreach (Firebase.Database.DataSnapshot snapshot in outsnap.Children)
            {
                // The room key is both the shown title and the key passed on when the room is
                // entered.
                addroom(snapshot.Key, snapshot.Child("sans").ChildrenCount.ToString() + "명", snapshot.Key);
            }
        }));
    }



    /// <summary>
    /// Creates one room item; an empty title produces nothing.
    /// </summary>
    void addroom(string BigTitle, string Desc, string Roomkey)
    {
        if (BigTitle.Equals("")) return;
        GameObject Item_Tx = Instantiate(Itmx_room);
        csroomitem ns = Item_Tx.GetComponent<csroomitem>();
        ns.SetTitle(BigTitle);
        ns.Setdesc(Desc);
        ns.roomname = Roomkey;
        Button bt = Item_Tx.GetComponent<UnityEngine.UI.Button>();
        bt.onClick.AddListener(() =>
        {
            EnterRoom(Roomkey);
        });


        Item_Tx.transform.SetParent(lb_room, false);
    }

    /// <summary>
    /// Stores the room name and opens the chapter window for book code 5.
    /// </summary>
    public void EnterRoom(string roomkey)
    {
        GameGlobals.RoomName = roomkey;
        GameGlobals.nbookcode = 5;
        showModalWindows(GameGlobals.nbookcode);
    }



    /// <summary>
    /// Loads the student's point total from the server once, then refreshes the name label.
    /// </summary>
    void Read_Mypoint()
    {
        if (GameGlobals.SchooTopID.Equals("")) return;
        if (!GameGlobals.logined) return;
        // A positive mem_Point means it was already loaded, so the query runs only while it is
        // zero or less.
        if (GameGlobals.mem_Point > 0) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.tot1, "engcamp");
        string sql = string.Format("SELECT  * FROM user Where  power = 'student' and id = '{0}' limit 1;", SqlText(GameGlobals.mem_id));
        StartCoroutine(pbs.OpenSql(sql, (System.Data.DataTable dtresult) =>
        {
            if (dtresult != null)
            {

                if (dtresult.Rows.Count == 1)
                {


                    // Takes the first and only row; the query asks for at most one student with
                    // this id.
                    GameGlobals.mem_Point = Convert.ToDouble(dtresult.Rows[0]["point"] ?? 0);
                    RefreshState();
                }
            }
        }));
    }

    #region 전체순위 랭킹


    /// <summary>
    /// Shows the top 15 students of the academy by monthly points.
    /// </summary>
    void Read_Ranking_month()
    {

        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.tot1, "engcamp");
        // Ties on monthpoint are broken by daypoint, then point, then lemon.
        string sql = string.Format("select name, nick, monthpoint, daypoint from user "
      + " where power = 'student' and academy_idx= '{0}'"
      + " order by monthpoint desc, daypoint desc, point desc, lemon desc limit 15;", GameGlobals.PreSchoolId_idxTot);

        StartCoroutine(pbs.OpenSql(sql, (System.Data.DataTable dtresult) =>
        {
            if (dtresult != null)
            {
                if (dtresult.Rows.Count > 0)
                {
                    String rankstr = "";
                    DataRow row;
                    for (int i = 0; i < dtresult.Rows.Count; i++)
                    {
                        row = dtresult.Rows[i];

                        // Builds one line per student with rank, points, name and nick, e.g. the
                        // third row with 12345 points gives 3위(12,345pt) followed by name-nick.
                        rankstr = rankstr + string.Format("{0}위({1}pt) {2}-{3}\n", (i + 1).ToString(),
                            (Convert.ToDouble(row["monthpoint"])).ToString("0,0", System.Globalization.CultureInfo.InvariantCulture),
                            (row["name"] ?? ""),
                            (row["nick"] ?? ""));

                    }

                    tbRankMonth.text = rankstr;
                    // Keeps the width at 570 and grows the height to fit all lines, so the scroll
                    // view can hold the whole list.
                    tbRankMonth.rectTransform.sizeDelta = new Vector2(570, tbRankMonth.preferredHeight);
                }
            }
        }));

    }
    /// <summary>
    /// Same as the monthly ranking but ordered and labelled by daypoint.
    /// </summary>
    void Read_Ranking_today()
    {

        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.tot1, "engcamp");
        string sql = string.Format("select name, nick, daypoint from user "
      + " where power = 'student' and academy_idx= '{0}'"
      + " order by daypoint desc, point desc, lemon desc limit 15;", GameGlobals.PreSchoolId_idxTot);

        StartCoroutine(pbs.OpenSql(sql, (System.Data.DataTable dtresult) =>
        {
            if (dtresult != null)
            {
                if (dtresult.Rows.Count > 0)
                {
                    String rankstr = "";
                    DataRow row;
                    for (int i = 0; i < dtresult.Rows.Count; i++)
                    {
                        row = dtresult.Rows[i];

                        rankstr = rankstr + string.Format("{0}위({1}pt) {2}-{3}\n", (i + 1).ToString(),
                            (Convert.ToDouble(row["daypoint"])).ToString("0,0", System.Globalization.CultureInfo.InvariantCulture),
                            (row["name"] ?? ""),
                            (row["nick"] ?? ""));

                    }

                    tbRankToday.text = rankstr;
                    tbRankToday.rectTransform.sizeDelta = new Vector2(570, tbRankToday.preferredHeight);
                }
            }
        }));

    }
    #endregion

    /// <summary>
    /// Reads the newest School_mem row for this school to get academy_idx, which both rankings
    /// filter on.
    /// </summary>
    void Read_Schoolmem()
    {
        if (GameGlobals.SchooTopID.Equals("")) return;
        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.mssql, "imtmssql");
        string sql = string.Format("SELECT Top 1 * FROM School_mem Where SchooTopID = '{0}' ORDER BY IDx DESC;", SqlText(GameGlobals.SchooTopID));
        StartCoroutine(pbs.OpenSql(sql, (System.Data.DataTable dtresult) =>
        {
            if (dtresult != null)
            {

                if (dtresult.Rows.Count == 1)
                {
                    // The rankings are started only from here, after academy_idx is stored,
                    // because their queries use it.
                    GameGlobals.PreSchoolId_idxTot = Convert.ToDouble(dtresult.Rows[0]["academy_idx"] ?? 0);
                    Read_Ranking_month();
                    Read_Ranking_today();
                }
            }
        }));

    }
    #region // 전체포인트 보내기
    /// <summary>
    /// Runs a point update built by SetTotPoint; an empty command or a logged-out state does
    /// nothing.
    /// </summary>
    public void ShotTotPoint(string shotsql)
    {
        if (shotsql.Equals("")) return;
        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.tot1, "engcamp");


        StartCoroutine(pbs.OpenSql(shotsql, (System.Data.DataTable dtresult) =>
        {
            if (dtresult == null) return; //보내지 못한 포인트는 남겨둔다
            Debug.Log("포인트 보내기 완수");
            // After the server accepts the update, the pending points move into mem_Point and the
            // quiz counters reset, so the same points are not sent again.
            GameGlobals.mem_Point += GameGlobals.mem_Point_temp;
            GameGlobals.mem_Point_temp = 0;
            GameGlobals.jumsu = 0;
            GameGlobals.playQcnt = 0;
            RefreshState();

        }));
    }
    /// <summary>
    /// Builds the SQL update that adds GetP to the student's point, daypoint, monthpoint and
    /// imtpoint, and a tenth of it to lemon; e.g. GetP 50 adds 50 to each and 5 to lemon.
    /// </summary>
    public string SetTotPoint(string mem_id, double GetP)
    {
        string SetTotPointCommand = "";
        // Returns an empty command when the academy id is not known yet or there are no points,
        // which ShotTotPoint treats as nothing to send.
        if (GameGlobals.PreSchoolId_idxTot == 0) return SetTotPointCommand;

        if (GetP == 0) return SetTotPointCommand;

        SetTotPointCommand = string.Format("update user  set point = ifnull(point,0) + {0}, daypoint = ifnull(daypoint,0) + {0}, monthpoint = ifnull(monthpoint,0) + {0},  lemon = ifnull(lemon,0) + {2}, imtpoint = ifnull(imtpoint,0) + {0} where power = 'student' and  id = '{1}';", GetP, SqlText(mem_id), (GetP * 0.1).ToString());
        return SetTotPointCommand;
    }
    #endregion

    /// <summary>
    /// Shows the name with confirmed plus pending points, e.g. 1200 and 34 give name(1,234pt).
    /// </summary>
    void RefreshState()
    {
        tbName.text = string.Format("{0}({1}pt)", GameGlobals.mem_name, (GameGlobals.mem_Point + GameGlobals.mem_Point_temp).ToString("0,0", System.Globalization.CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Runs when the menu scene loads, including after returning from the quiz scene.
    /// </summary>
    void Start()
    {
        GameGlobals.RootPath = Application.persistentDataPath;
        // Pending points mean a quiz just ended; its result row and the point update are sent
        // before anything else is read.
        if (GameGlobals.mem_Point_temp!=0)
        {
            Save_Result(GameGlobals.jumsu, GameGlobals.TotalTime, Convert.ToInt32(GameGlobals.jumsu), Convert.ToInt32(GameGlobals.playQcnt - GameGlobals.jumsu), Convert.ToInt32(GameGlobals.playQcnt), GameGlobals.mem_Point_temp, GameGlobals.nbookName, 0, GameGlobals.nbookcode, GameGlobals.nNameIndex);
            ShotTotPoint(SetTotPoint(GameGlobals.mem_id, GameGlobals.mem_Point_temp));

        }
        // These reads run before logined is set to true below, so they only proceed if an earlier
        // scene already set it.
        Read_Schoolmem();
        Read_Mypoint();
        GetBookCodelist();

        RefreshState();

        // Sets the flag after the reads above have checked it, so the check inside LoadSplan
        // passes.
        GameGlobals.logined = true;
        if (GameGlobals.logined)
        {
            LoadSplan(PlayerPrefs.GetString("mem_id", GameGlobals.mem_id));


        }

        cb = GetComponentInParent<csBookFilehandle>();
        // Members are loaded from file when the table is missing or empty.
        if (GameGlobals.Dtmembers == null)
        {
            GameGlobals.Dtmembers = cb.LoadDTmembers();
        }
        else if (GameGlobals.Dtmembers.Rows.Count == 0)
        {
            GameGlobals.Dtmembers = cb.LoadDTmembers();
        }

       // Filled only on the first Start of this object; Add throws if a mem_id appears twice in
       // the table.
       if(dickorname.Count==0)
        {
            foreach (System.Data.DataRow memberRow in GameGlobals.Dtmembers.Rows)
            {
                dickorname.Add(memberRow["mem_id"].ToString(), memberRow["mem_name"].ToString());

                if(!ClassList.Contains(memberRow["SClass"].ToString())) ClassList.Add(memberRow["SClass"].ToString());
            }
        }
       NowClasslabel.text = "ClassName : " + GameGlobals.SClass;

        
        // Class size used later to work out how many students have not finished a chapter.
        GameGlobals.ClassStuCount = GetSclassMemCnt(GameGlobals.SClass);
        // Panel index 2 means the player left from the book list, so that list and the chapter
        // window are reopened instead of the main panel.
        if (GameGlobals.pre_panel_idx == 2)
        {
            mainpanel.SetActive(false);
            ShowBooks(GameGlobals.pre_books_idx);
            StartCoroutine(DelayshowModalWindows(GameGlobals.nbookcode));
        }

        // Writes the current member table back through the file helper.
        cb.Save_members();
    }

    /// <summary>
    /// Requests the student's plan rows, newest first, and passes them to result_splan.
    /// </summary>
    void LoadSplan(string mem_id)
    {
        if (mem_id.Equals("")) return;
        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.mssql, "imtmssql");
        string sql = string.Format("SELECT * FROM SPlan Where SchoolID = '{0}' ORDER BY ID DESC;", SqlText(mem_id));
        StartCoroutine(pbs.OpenSql(sql, result_splan));

    }
    /// <summary>
    /// Adds a plan button for each row that has a TextBook value; the description is always empty
    /// here.
    /// </summary>
    private void result_splan(System.Data.DataTable dtresult)
    {
        if (dtresult != null && dtresult.Rows.Count > 0)
        {

            DataRow row;

            String grouping = "";
            for (int i = 0; i <= dtresult.Rows.Count - 1; i++)
            {
                row = dtresult.Rows[i];

                if (dtresult.Columns.Contains("TextBook") && row["TextBook"] != null)
                {
                    addVerticalBT(row["TextBook"].ToString(), grouping, row);
                }
            }
        }
        else
        {
            Debug.Log("데이터 로딩 실패 ");

        }
    }

    /// <summary>
    /// Waits 0.2 seconds before opening the chapter window, then clears the flag that hid the main
    /// panel.
    /// </summary>
    IEnumerator DelayshowModalWindows(double bookcode)
    {
        yield return new WaitForSeconds(0.2f);
        showModalWindows(bookcode);
        GameGlobals.noShow_mainpanel = false;
    }

    /// <summary>
    /// Hides the loading animation and, when a book's file was reported missing, saves that book's
    /// data again and clears both markers.
    /// </summary>
    public void NotQxccResave()
    {
        ani_loading.SetActive(false);
        
        if (GameGlobals.bookqxcc_idx > 0 & GameGlobals.bookqxcc_FsNotexist)
        {
            GetComponent<fbsavebookdata>().SaveBookQxcc(GameGlobals.bookqxcc_idx);
            GameGlobals.bookqxcc_FsNotexist = false;
            GameGlobals.bookqxcc_idx = 0;

        }

    }
    /// <summary>
    /// Opens the chapter window for a book: sets the current book, clears the old chapters, starts
    /// the two watchers and then the file read whose callback they wait on.
    /// </summary>
    void showModalWindows(double bookcode)
    {
        fbsavebookdata cbb = GetComponent<fbsavebookdata>();

        mainpanel.SetActive(false);
        GameGlobals.nbookcode = bookcode;

        if (GameGlobals.nSPlan != null)
        {
            // The name comes from the last plan row stored by addVerticalBT, not from the book
            // that was clicked.
            GameGlobals.nbookName = GameGlobals.nSPlan["TextBook"].ToString();
        }

        // Media for a book lives under RootPath with the book code as folder, e.g. code 123 gives
        // RootPath/123.
        GameGlobals.bookmediaPath = string.Format("{0}/{1}", GameGlobals.RootPath, bookcode.ToString());

        if (!ani_loading.activeSelf)
        {
            ani_loading.SetActive(true);
        }
        mainpanel.SetActive(false);
        modalbox.SetActive(true);
        foreach (Transform child in lb_SubChapter.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        MdWin.Play("Modal Window In");

        // Flags are reset before the read starts, so a result from an earlier book cannot trigger
        // WaitingChapter.
        Bool_Wait_result_chaper = false;
        Bool_result_chaper = false;
        StartCoroutine(WaitingChapter());
        StartCoroutine(WaitingQxccSave());

        // The read reports through Result_Chapter_Wait, which only sets flags; WaitingChapter acts
        // on them.
        StartCoroutine(cb.GetBookDataFileSave_Read(bookcode,Result_Chapter_Wait));


    }

    /// <summary>
    /// Set by Result_Chapter_Wait and read by WaitingChapter to hand the file read result across
    /// coroutines.
    /// </summary>
    bool Bool_Wait_result_chaper = false;
    bool Bool_result_chaper = false;

    /// <summary>
    /// Callback for the book file read: records that it answered and whether it succeeded.
    /// </summary>
    void Result_Chapter_Wait(bool ok)
    {
        Bool_Wait_result_chaper = true;
        Bool_result_chaper = ok;
    }
    /// <summary>
    /// Polls every 0.5 seconds for a success result, giving up after 21 checks, about 10.5 seconds.
    /// </summary>
    IEnumerator WaitingChapter()
    {
        int outcnt = 0;
        while (!Bool_result_chaper &&  outcnt <= 20)
        {
            outcnt++;
            yield return new WaitForSeconds(0.5f);
        }

        // Only a success continues to the chapter list; on timeout or failure nothing more happens
        // here.
        if (Bool_result_chaper==true)
        {
            mediaDn_Step2(Bool_result_chaper);
            Bool_Wait_result_chaper = false;
            Bool_result_chaper = false;
            yield break;
        }
        

    }

    /// <summary>
    /// Polls the same way, about 10.5 seconds, for the missing-file marker and runs NotQxccResave
    /// if it appears.
    /// </summary>
    IEnumerator WaitingQxccSave()
    {
     
        int outcnt = 0;
        while (!GameGlobals.bookqxcc_FsNotexist && outcnt <= 20)
        {
            outcnt++;
            yield return new WaitForSeconds(0.5f);
        }

        if (GameGlobals.bookqxcc_FsNotexist == true)
        {
            NotQxccResave();
          
            yield break;
        }


    }

    /// <summary>
    /// On success builds the chapter list; otherwise marks the current book as missing its file so
    /// it can be saved again.
    /// </summary>
    void mediaDn_Step2(bool ok)
    {
        if (ok)
        {
            result_chaper(ok);
            
        }
        else
        {

            GameGlobals.bookqxcc_FsNotexist = true;
            GameGlobals.bookqxcc_idx = GameGlobals.nbookcode;


        }


    }
  void mediaDN_Finish(bool ok)
    {
    }

    /// <summary>
    /// Inserts one quiz result row with server time and keeps the command in ResultSql until the
    /// server accepts it.
    /// </summary>
    public void Save_Result(double mark, double studytime, int OCnt, int XCnt, int TCnt, double getpont, string BookName, double pg, double bcode, string nameindex)
    {
        string SetMarkCommand = string.Format("INSERT INTO result (userid, mark, studytime, ctime,SchooTopID, ClassName,OCnt,XCnt,TCnt,getpoint,BookName,pg,bookcode, NameIndex) VALUES('{0}', {1}, {2}, now(), '{3}', '{4}',{5},{6},{7},{8},'{9}',{10}, {11},'{12}');",
            SqlText(GameGlobals.mem_id),
            mark,
            studytime,
            SqlText(GameGlobals.SchooTopID),
            SqlText(GameGlobals.SClass),
            OCnt, XCnt, TCnt, getpont, BookName.Replace("'", "''"), pg, bcode, nameindex.Replace("'", "''")
            );

        // Commands are appended, so results that were not accepted build up in ResultSql.
        GameGlobals.ResultSql = GameGlobals.ResultSql + SetMarkCommand;

        postRecordset pbsp = new postRecordset(clsall.enum_Serveriplist.s219, "userstore");


        StartCoroutine(pbsp.OpenSql(SetMarkCommand, (System.Data.DataTable result) =>
        {
            if (result != null)
            {
                // A non-null result means the insert went through, so everything pending is
                // cleared.
                GameGlobals.ResultSql = "";
            }
        }));
    }

    
    /// <summary>
    /// Builds the answer data for the current book and one chapter item per NameIndex row, then
    /// reads the class results for these chapters from Firebase.
    /// </summary>
    private void result_chaper(bool ok)
    {
        DataTable dts = cb.GetNameIndexDT(GameGlobals.nbookcode);

        GameGlobals.co = new csOdab(GameGlobals.nbookcode, GameGlobals.nbookName,dts);
        if (ok)
        {
            
            if (GameGlobals.co.Dt_NameIndex != null)
            {
                foreach (DataRow row in GameGlobals.co.Dt_NameIndex.Rows)
                {
                    // Blank per and repeat become 0 so the int.Parse calls below get numbers.
                    if (row["per"].ToString().Equals("")) row["per"] = 0;
                    if (row["repeat"].ToString().Equals("")) row["repeat"]=0;
                    addChapterItem(row["NameIndex"].ToString()+ "( " + row["Qcnt"].ToString() + " 개)", "정답률 : " + row["per"].ToString()+"% 학습횟수: "+ row["repeat"].ToString(), row["NameIndex"].ToString(), int.Parse(row["repeat"].ToString()), int.Parse(row["per"].ToString()));
                }
            }

            // Class results arrive later in Result_Allview, which matches them to the chapter
            // items by name.
            StartCoroutine(rb.ReadResult_chapter(GameGlobals.nbookcode, GameGlobals.SClass, new GameGlobals.resultout(Result_Allview)));

        }


        StartCoroutine(WaitForIt());

    }

    /// <summary>
    /// Counts members whose SClass equals the given name, with quotes doubled for the filter
    /// expression.
    /// </summary>
    int GetSclassMemCnt(string SClassName)
    {
       DataRow[] dtr = GameGlobals.Dtmembers.Select(string.Format("SClass = '{0}'", SClassName.Replace("'", "''")));

        if (dtr == null) return 0;

        return dtr.Length;
    }





    #region // 스크롤정보 계산

    /// <summary>
    /// Adds class progress to each chapter item: finished and unfinished counts, the current user's
    /// score, and a ranking of students by points.
    /// </summary>
    public void Result_Allview(Firebase.Database.DataSnapshot outsnap)
    {

        if (outsnap == null) return;

        chaperitemScr tsc;

        int remainStd;
        #region 전체순위

        List<linedata> ll = new List<linedata>();
        string writeval = "";
        for (int i = 0; i < lb_SubChapter.childCount; i++)
        {
            tsc = lb_SubChapter.GetChild(i).GetComponent<chaperitemScr>();
            
            if (outsnap.HasChild(tsc.chaptername))
            {
                // Unfinished equals class size minus students with a result, e.g. 25 members and
                // 18 results give 7.
                remainStd = GameGlobals.ClassStuCount - Convert.ToInt32(outsnap.Child(tsc.chaptername).ChildrenCount);

                tsc.tbDesc.text = "\n완료자 :" + outsnap.Child(tsc.chaptername).ChildrenCount + "명  - 미완료 :" + remainStd.ToString() + " 명";
                //접속한 사용자는 배경색
                tsc.dic_resultchapter.Clear();
                foreach (Firebase.Database.DataSnapshot resultchapter in outsnap.Child(tsc.chaptername).Children)
                {
                    tsc.dic_resultchapter.Add(resultchapter.Key, Convert.ToDouble(resultchapter.Child("getpt").Value ?? 0));
                    // The current user's own record replaces the count text with their correct
                    // rate and sets their repeat count for the quiz scene.
                    if (GameGlobals.mem_id.Equals(resultchapter.Key))
                    {
                        tsc.tbDesc.text = "정답률:"+ resultchapter.Child("per").Value;
                        tsc.myRepeatCnt = Convert.ToDouble(resultchapter.Child("repeatcnt").Value ?? 0);
                        // A rate of 80 or more highlights the item in red.
                        if (Convert.ToUInt16(resultchapter.Child("per").Value??0)>=80) tsc.backimg.color = new Color32(170, 25, 25, 150);
                    }

                    // Unknown ids show as the raw key; missing rate, repeat and points show as 0.
                    writeval = string.Format("{0}:{1}% - {2}회 {3}pt", dickorname.GetValueOrDefault(resultchapter.Key, resultchapter.Key), resultchapter.Child("per").Value??"0", resultchapter.Child("repeatcnt").Value??"0", resultchapter.Child("getpt").Value ?? 0);

                    ll.Add(new linedata(Convert.ToDouble(resultchapter.Child("getpt").Value ?? 0), writeval));

                }
                // The sorted ranking is appended, and the list is cleared for the next chapter.
                tsc.tbDesc.text = tsc.tbDesc.text + Sort_ResultChapter(ll);
                ll.Clear();
            }
        }
        #endregion

    }

    /// <summary>
    /// Sorts lines by points, highest first, and numbers them from 1; equal points keep no set
    /// order.
    /// </summary>
    private string Sort_ResultChapter(List<linedata> lines)
    {
        lines.Sort((A, B) => {
            if (A.getpt > B.getpt) {
                // A가 더 크기 때문에 내림차순 자리 바꾸기
                return -1;
            } else if (A.getpt < B.getpt) {
                // 반대 경우도 마찬가지
                return 1;
            }

            return 0;
        });
        string rstring = "";
        for(int i =0; i< lines.Count; i++)
        {
            rstring = rstring+"\n"+(i+1).ToString()+"위 "+ lines[i].viewtext;
        }
        return rstring;
    }


    /// <summary>
    /// One ranking line: its points for sorting and the text to show.
    /// </summary>
    class linedata
    {
        public double getpt;
        public string viewtext;

        public linedata(double _getpt, string _viewtext)
        {
            getpt = _getpt;
            viewtext = _viewtext;
        }
    }





    #endregion

    #region 로딩실패 보여주기

    /// <summary>
    /// Gives new items a second to be created before resetting the scroll position and hiding the
    /// loading animation.
    /// </summary>
    IEnumerator WaitForIt()
    {
        yield return new WaitForSeconds(1.0f);

        sbrect.verticalNormalizedPosition = 1;
        if (ani_loading.activeSelf)
        {
            ani_loading.SetActive(false);
        }
    }
    #endregion
    #region  씬 로드하기


    /// <summary>
    /// Passes the chosen chapter's data to the quiz scene through GameGlobals and loads that scene.
    /// </summary>
    void loadSence(string ChapeterName, chaperitemScr nc)
    {
        if (!ani_loading.activeSelf)
        {
            ani_loading.SetActive(true);
        }
        if (modalbox.activeSelf)
        {
            modalbox.SetActive(false);
        }

        // The quiz scene gets this chapter's class points and the user's repeat count.
        GameGlobals.dic_resultchapter = nc.dic_resultchapter;
        GameGlobals.nNameIndex = ChapeterName;
        GameGlobals.ChapterRepeatCnt = nc.myRepeatCnt;
        // Coming from the book list, the main panel stays hidden when the menu scene returns.
        if (GameGlobals.pre_panel_idx == 2)
        {
            GameGlobals.noShow_mainpanel = true;
        }
        SceneManager.LoadSceneAsync("mainqscene");

    }
    #endregion



    #region 교재 오브젝트 추가
    /// <summary>
    /// Creates a class-book button that opens the chapter window for its book code.
    /// </summary>
    void addBookBt(string BigTitle, string Desc, double bookcode)
    {
        if (BigTitle.Equals("")) return;
        GameObject Item_Tx = Instantiate(Itmx_vb);
        VerticalButtonScr ns = Item_Tx.GetComponent<VerticalButtonScr>();
        ns.vb_tbTitle.text = BigTitle;
        ns.vb_tbDesc.text = Desc;
        ns.bookcode = bookcode;
        ns.vb_backimg.sprite = word;
        ns.vb_Bt.onClick.AddListener(() =>
        {
            showModalWindows(bookcode);
        });


        Item_Tx.transform.SetParent(lb_ClassBook, false);
    }

    /// <summary>
    /// Creates a plan button for one SPlan row and stores that row as the current plan.
    /// </summary>
    void addVerticalBT(string BigTitle, string Desc, DataRow srow)
    {
        if (BigTitle.Equals("")) return;
        GameObject Item_Tx = Instantiate(Itmx_vb);
        VerticalButtonScr ns = Item_Tx.GetComponent<VerticalButtonScr>();
        ns.vb_tbTitle.text = BigTitle;
        ns.vb_tbDesc.text = Desc;
        ns.splandtr = srow;
        ns.vb_backimg.sprite = schoolbooks;


        // Each call replaces nSPlan, so after a full load it holds the last row processed.
        GameGlobals.nSPlan = srow;

        // The bookcode column is added once per table, since later rows see it already present.
        if (!GameGlobals.nSPlan.Table.Columns.Contains("bookcode"))
        {
            GameGlobals.nSPlan.Table.Columns.Add("bookcode", typeof(double));
        }
        if (GameGlobals.nSPlan.Table.Columns.Contains("BookTimelen") && GameGlobals.nSPlan["BookTimelen"] != null && !GameGlobals.nSPlan["BookTimelen"].ToString().Equals(""))
        {
            // A blank bookcode is taken from BookTimelen.
            if (GameGlobals.nSPlan["bookcode"].ToString().Equals(""))
            {
                GameGlobals.nSPlan["bookcode"] = GameGlobals.nSPlan["BookTimelen"] ?? "0";
            }

            if (GameGlobals.nSPlan["bookcode"].ToString().Equals("")) GameGlobals.nSPlan["bookcode"] = "0";
            // Only rows with a code other than 0 are placed under lb_Splan and wired; double.Parse
            // throws on a value that is not a number.
            if (!GameGlobals.nSPlan["bookcode"].ToString().Equals("0"))
            {
                double bc = double.Parse(GameGlobals.nSPlan["bookcode"].ToString());
                ns.vb_Bt.onClick.AddListener(() =>
                {
                    showModalWindows(bc);
                });
                Item_Tx.transform.SetParent(lb_Splan, false);

            }

        }

    }
    #endregion

    #region 단원오브젝트 추가
    /// <summary>
    /// Creates one chapter item; clicking it loads the quiz scene for that NameIndex.
    /// </summary>
    void addChapterItem(string BigTitle, string Desc, string NameIndex, int repeat, int per)
    {
        if (BigTitle.Equals("")) return;
        GameObject Item_Tx = Instantiate(Itmx_Chapter);
        chaperitemScr nctscr = Item_Tx.GetComponent<chaperitemScr>();
        nctscr.tbTitle.text = BigTitle;
        nctscr.tbDesc.text = Desc;
        nctscr.chaptername = NameIndex;
        nctscr.magnic = resultmagnify;
        // Highlights only rates above 80, while Result_Allview highlights from 80.
        if (per>80) nctscr.backimg.color = new Color32(170, 25, 25, 150);
        nctscr.Bt.onClick.AddListener(() =>
        {
            loadSence(NameIndex, nctscr);
        });
        Item_Tx.transform.SetParent(lb_SubChapter, false);
    }
    #endregion

    #region 스플랜
    /// <summary>
    /// Requests the plan rows in the same way as LoadSplan and passes them to result_splan.
    /// </summary>
    void SaveResult(string mem_id)
    {
        if (mem_id.Equals("")) return;
        if (!GameGlobals.logined) return;
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.mssql, "imtmssql");
        string sql = string.Format("SELECT * FROM SPlan Where SchoolID = '{0}' ORDER BY ID DESC;", SqlText(mem_id));
        StartCoroutine(pbs.OpenSql(sql, result_splan));

    }
    private void result_Save(System.Data.DataTable dtresult)
    {
    }
    #endregion
    /// <summary>
    /// The int passed to ShowBooks is cast to this enum, so the order of the values sets which
    /// number picks which list.
    /// </summary>
    public enum booktype { word, listening, myschool, grammar, bestfriend, storybooks }

    /// <summary>
    /// Shows books from the encrypted cache at once, then queries the server for this school's
    /// books and the shared ones.
    /// </summary>
    private void GetBookCodelist()
    {
        if (GameGlobals.SchooTopID == null) return;
        string sqlFormat = "Select * from bookcode Where (SchooTopID = '{0}'  or SchooTopID = 'welvirel' or SchooTopID = '{2}')";

        string sql = string.Format(sqlFormat, SqlText(GameGlobals.SchooTopID),  "galraria", "not");
        postRecordset pbs = new postRecordset(clsall.enum_Serveriplist.s103, "qdb");
        // Loadbooks returns null when no cache file exists yet.
        GameGlobals.Dtbooks = Loadbooks();
        StartCoroutine(pbs.OpenSql(sql, result_books));
    }


    /// <summary>
    /// Stores a non-empty result as the book table and rewrites the cache; an empty or failed
    /// result keeps the cached table.
    /// </summary>
    private void result_books(System.Data.DataTable dtresult)
    {
        if (dtresult == null) return;
        if (dtresult.Rows.Count > 0)
        {
            GameGlobals.Dtbooks = dtresult;

            string fsavepath = string.Format("{0}/books.qxcc", GameGlobals.RootPath);

            StringWriter writer = new StringWriter();
            dtresult.WriteXml(writer);

            // The table is saved as XML, encrypted into books.qxcc.
            cb.EncryptFile(writer.ToString(), fsavepath, "BOOKSKEY");

        }
        else
        {

            Debug.Log("데이터 로딩 실패 ");

        }
    }

    /// <summary>
    /// Reads the encrypted books.qxcc back into a table, or returns null when the file is missing.
    /// </summary>
    public System.Data.DataTable Loadbooks()
    {
        string fsavepath = string.Format("{0}/books.qxcc", GameGlobals.RootPath);
        if (File.Exists(fsavepath))
        {
            if (cb == null) cb = new csBookFilehandle();
            string outxml = cb.DecryptString(fsavepath, "BOOKSKEY");
            return cb.ReadXmlToDT(outxml);
        }
        return null;
    }

    void addBookBt_toBooklist(Transform targetobj,string BigTitle, string Desc, double bookcode, Sprite sp)
    {
        if (BigTitle.Equals("")) return;
        GameObject Item_Tx = Instantiate(Itmx_vb);
        VerticalButtonScr ns = Item_Tx.GetComponent<VerticalButtonScr>();
        ns.vb_tbTitle.text = BigTitle;
        ns.vb_tbDesc.text = Desc;
        ns.bookcode = bookcode;
        ns.vb_backimg.sprite = sp;
        ns.vb_Bt.onClick.AddListener(() =>
        {
            showModalWindows(bookcode);
        });


        Item_Tx.transform.SetParent(targetobj, false);
    }


    /// <summary>
    /// Starts ShowBookCo for the given booktype number.
    /// </summary>
    public void ShowBooks(int typeint)
    {

        StartCoroutine(ShowBookCo(typeint));
    }
    /// <summary>
    /// Rebuilds the book list for one category from GameGlobals.Dtbooks, sorted by BookName.
    /// </summary>
    public IEnumerator ShowBookCo(int targettype)
    {

        // Without a book table there is nothing to list and the loading animation is left as it
        // is.
        if (GameGlobals.Dtbooks == null) yield break;
        if (!ani_loading.activeSelf) { ani_loading.SetActive(true); }

        foreach (Transform child in lb_BooksList.transform)
        {
            GameObject.Destroy(child.gameObject);
        }
        DataRow[] dtr;
        Sprite targetsp;

        // The chosen list is saved so Start can reopen it when the menu scene returns.
        GameGlobals.pre_books_idx = targettype;

        // Every category except myschool is limited to rows whose SchooTopID is welvirel.
        switch ((booktype)targettype)
        {
            case booktype.word:
                dtr = GameGlobals.Dtbooks.Select(string.Format("(category = '{0}') and SchooTopID = 'welvirel'", "IMT단어장"),"BookName ASC");
                targetsp = word;
                break;
            case booktype.listening:
                dtr = GameGlobals.Dtbooks.Select(string.Format("(category = '{0}' or category = '{1}') and SchooTopID = 'welvirel'", "듣기평가", "IMT듣기"), "BookName ASC");
                targetsp = listening;
                break;
            case booktype.myschool:
                dtr = GameGlobals.Dtbooks.Select(string.Format("SchooTopID = '{0}'", SqlText(GameGlobals.SchooTopID)), "BookName ASC");
                targetsp = schoolbooks;
                break;
            case booktype.grammar:
                dtr = GameGlobals.Dtbooks.Select(string.Format("category = '{0}' and SchooTopID = 'welvirel'", "문법문제은행"), "BookName ASC");
                targetsp = grammar;
                break;
            case booktype.bestfriend:
                dtr = GameGlobals.Dtbooks.Select(string.Format("category = '{0}' and SchooTopID = 'welvirel'", "BEST FRIEND"), "BookName ASC");
                targetsp = bestfriend;
                break;
            case booktype.storybooks:
                dtr = GameGlobals.Dtbooks.Select(string.Format("category = '{0}' and SchooTopID = 'welvirel'", "STORY BOOK"), "BookName ASC");
                targetsp = storybooksp;
                break;
            // Numbers outside the enum get the word list plus Word Bridge.
            default:
                targetsp = word;
                dtr = GameGlobals.Dtbooks.Select(string.Format("(category = '{0}' or category = '{1}') and SchooTopID = 'welvirel'", "IMT단어장", "Word Bridge"), "BookName ASC");
                break;
                
        }
        
        if (dtr != null)

        {
            string bn;
            for (int i = 0; i < dtr.Length; i++)
            {
                DataRow row = dtr[i];
                bn = row["BookName"].ToString();
                // Titles containing Masters, Professors or Doctors are left out of every list.
                if (bn.IndexOf("Masters") < 0 && bn.IndexOf("Professors") < 0 && bn.IndexOf("Doctors") < 0)
                {
                    addBookBt_toBooklist(lb_BooksList, row["BookName"].ToString(), "전체 문제 : " + row["Tcnt"].ToString(), Convert.ToDouble(row["idx"]), targetsp);
                }
            }
        }


        // Hidden here rather than through WaitForIt, since all buttons are created within this one
        // frame.
        ani_loading.SetActive(false);
        yield break;
    }
    #endregion
}
