/*
 * Holds process-wide static state that any script can reach: login and member details, the current
 * book, chapter and class, cached DataTables and snapshots, scoring counters and UI position
 * indexes. Any code can read or overwrite these fields at any time, so their values depend on the
 * order in which other scripts assign them, and nothing here resets or validates them.
 */
using Firebase.Database;
using System.Data;
using UnityEngine;
using Firebase.Storage;
using System.Collections.Generic;
using Firebase;

public static class GameGlobals
{
	/// <summary>
	/// Callback type for operations that report only success or failure.
	/// </summary>
	public delegate void ResultBool(bool outok);
    public static Dictionary<string, double> dic_resultchapter;

	public static csBookFilehandle cb;

	/// <summary>
	/// Callback type that hands back a Firebase DataSnapshot once a read completes.
	/// </summary>
	public delegate void resultout(DataSnapshot outsnap);
    
    public static GameObject EnableCb;
	public static string ResultSql = "";

	public static bool bookqxcc_FsNotexist;
	public static double bookqxcc_idx;
	public static int ver=0;
	/// <summary>
	/// Starts false, and the fields below keep their initial values until other code assigns them.
	/// </summary>
	public static bool logined = false;
	public static string mem_id = "demo0900";
	public static string mem_pass = "";
	public static string SchooTopID = "demo";
    public static double PreSchoolId_idxTot;
	public static string mem_name = "홍길동";
	public static string SClass = "22";
	public static double nbookcode = 5;
	public static string nbookName = "";
	public static string nNameIndex = "Chapter 01";
    public static double ChapterRepeatCnt = 0;

    public static DataTable DtSPlan;
	public static DataRow nSPlan;
	public static DataTable dtQAll;
	public static DataTable dtQAll_odab;
	public static DataTable dtNameIndex;
	public static DataTable odab;
	public static DataTable Dtmembers;
	public static DataTable Dtbooks;
	public static string bookmediaPath="";
	public static string RootPath = "";
	public static DataSnapshot tempshot;
	
	

	public static int per =0;
	public static double sw = 0;
	public static double ew = 0;
	public static double addnum = 0;
	public static double acumnum = 0;
	public static csOdab co = new csOdab(0,"", null);
	public static double mem_Point;
	public static double mem_Point_temp;
	public static double jumsu;
	public static double playQcnt;
	public static float TotalTime;
		
	
  
	public static string RoomName = "";
	public static int loginStuCount = 0;


    public static int ClassStuCount = 0;
    public static int pre_panel_idx = 0;
    public static bool noShow_mainpanel = false;
    public static int pre_books_idx = 0;
}
