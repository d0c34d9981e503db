/*
 * Opens the main scene and checks what it shows and what it stores: the class name, points and
 * rankings, a finished chapter's result and its points, and the books list read from its cached
 * file by category. It also covers the study-plan and class-book lists, building, uploading and
 * downloading a book with chapters ranked by class results, battle rooms, the month chart and the
 * chapter preview. Tests seed data with Sql and Realtime before OpenMain or a scene load. They
 * then run commands and wait game seconds before asserting on Show, Log and the globals.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MainTests : GameTest
{
    public MainTests(ServerFixture f) : base(f) { }

    /// <summary>
    /// These are results of chapter Chapter 01 of book 5 in class 22. per 90, 60 and 50 give the
    /// order demo0900, demo1234, demo7777 checked below, and demo7777 has no entry in the member
    /// list.
    /// </summary>
    const string ClassResults = "{\"demo\": {\"22\": {\"5\": {\"Chapter 01\": {"
        + "\"demo0900\": {\"per\": 90, \"repeatcnt\": 2, \"getpt\": 40}, \"demo1234\": {\"per\": 60, \"repeatcnt\": 1, \"getpt\": 20}, "
        + "\"demo7777\": {\"per\": 50, \"repeatcnt\": 1, \"getpt\": 10}}}}}}";

    /// <summary>
    /// Gives the path of a stored object under the storage folder of FirebaseApp.StandInFolder.
    /// Storage("5/5.qxcc") is where a built book 5 is expected.
    /// </summary>
    string Storage(string path) => Path.Combine(Firebase.FirebaseApp.StandInFolder, "storage", "trainer-bucket.example", path);

    /// <summary>Opens the demo book from the books list: the first click builds it, the second shows the chapters.</summary>
    void OpenBook()
    {
        Run("call maincontroll ShowBooks 0", "click Demo Words");
        Wait(2);
        Run("click Demo Words");
        Wait(2);
    }

    [Fact]
    public void StartShowsClassNamePointsRankingsAndSavesAFinishedChapter()
    {
        OpenMain();
        string show = Show();
        Assert.True(File.Exists(Path.Combine(Data, "mems-demo.qxcc")));
        Assert.Contains("NowClasslabel: ClassName : 22", show);
        // The name label writes points with a thousands separator, so 1200 shows as 1,200pt.
        Assert.Contains("tbName: 홍길동(1,200pt)", show);
        // The month and today rankings order the same two members differently, by their points:
        // 300 over 200, and 50 over 30.
        Assert.Contains("tbRankMonth: 1위(300pt) 홍길동-gildong | 2위(200pt) 김민수-minsu", show);
        Assert.Contains("tbRankToday: 1위(50pt) 김민수-minsu | 2위(30pt) 홍길동-gildong", show);

        // These globals describe a finished chapter: jumsu 4 right of playQcnt 5, 90 seconds and
        // 50 points. Loading main saves them as OCnt 4, XCnt 1 and TCnt 5, and adds the 50 to the
        // 1,200 shown before, giving 1250.
        GameGlobals.mem_Point_temp = 50;
        GameGlobals.jumsu = 4;
        GameGlobals.playQcnt = 5;
        GameGlobals.TotalTime = 90;
        GameGlobals.nbookName = "Demo Words";
        GameGlobals.nNameIndex = "Chapter 01";
        Run("load main");
        Wait(1.5);
        var saved = Sql("userstore", "SELECT OCnt, XCnt, TCnt, studytime, BookName FROM result WHERE getpoint = 50 AND NameIndex = 'Chapter 01'");
        Assert.Equal(new object[] { "4", "1", "5", "90", "Demo Words" }, saved.Rows.Cast<System.Data.DataRow>().Single().ItemArray);
        Assert.Equal("1250", Sql("engcamp", "SELECT point FROM user WHERE id = 'demo0900'").Rows[0][0]);
        Assert.Contains("tbName: 홍길동(1,250pt)", Show());

        // points the server did not take stay to be sent again
        GameGlobals.mem_Point_temp = 30;
        // A statement on a table that does not exist makes the send fail, so the 30 pending points
        // and the shown total of 1,250 both stay.
        Run("call maincontroll ShotTotPoint \"update nosuchtable set point = 1\"");
        Wait(0.5);
        Assert.Equal(30, GameGlobals.mem_Point_temp);
        Assert.Contains("tbName: 홍길동(1,250pt)", Show());

        // a school with no members is asked once
        Sql("imtmssql", "DELETE FROM _members_");
        // Counts the failure messages already in the log, so that exactly one more is expected
        // after Save_members finds no members.
        int failed = Regex.Matches(Log, "데이터 로딩 실패").Count;
        Run("call maincontroll Save_members");
        Wait(1);
        Assert.Equal(failed + 1, Regex.Matches(Log, "데이터 로딩 실패").Count);
    }

    [Fact]
    public void ShowBooksListsTheBooksOfACategoryFromTheCachedList()
    {
        OpenMain();
        Assert.True(File.Exists(Path.Combine(Data, "books.qxcc")));
        // bookcode is emptied after the first opening wrote books.qxcc, so reloading main can list
        // books only from that file.
        Sql("qdb", "DELETE FROM bookcode");
        Run("load main");
        Wait(1.5);
        Run("call maincontroll ShowBooks 0");
        Wait(0.2);
        Assert.Contains("lb_BooksList/Itmx_vb(Clone)/vb_tbTitle: Demo Words", Show());
        Assert.Contains("lb_BooksList/Itmx_vb(Clone)/vb_tbDesc: 전체 문제 : 6", Show());
        // Category 2 holds only Demo School Book and category 1 holds none, so each call replaces
        // the list rather than adding to it.
        Run("call maincontroll ShowBooks 2");
        Wait(0.2);
        Assert.Contains("lb_BooksList/Itmx_vb(Clone)/vb_tbTitle: Demo School Book", Show());
        Assert.DoesNotContain("lb_BooksList/Itmx_vb(Clone)/vb_tbTitle: Demo Words", Show());
        Run("call maincontroll ShowBooks 1");
        Wait(0.2);
        Assert.DoesNotContain("lb_BooksList/", Show());
    }

    [Fact]
    public void StudyPlanButtonOpensItsBook()
    {
        // A plan row for a book with no code in bookdata must not appear in lb_Splan, while Demo
        // Words still does.
        Sql("imtmssql", "INSERT INTO SPlan (SchoolID, TextBook, BookTimelen) VALUES ('demo0900', 'No Code Book', '')");
        OpenMain();
        Assert.Contains("lb_Splan/Itmx_vb(Clone)/vb_tbTitle: Demo Words", Show());
        Assert.DoesNotContain("lb_Splan/Itmx_vb(Clone)/vb_tbTitle: No Code Book", Show());
        Run("click Demo Words");
        Wait(2);
        Assert.Contains("panels: modalbox", Show());
        Assert.True(File.Exists(Storage("5/5.qxcc")));
    }

    [Fact]
    public void OpeningABookBuildsUploadsDownloadsAndListsChaptersWithClassResults()
    {
        // Emptying SPlan takes Demo Words out of the plan list, so the only Demo Words item to
        // click is the one in the books list.
        Sql("imtmssql", "DELETE FROM SPlan");
        Realtime(ClassResults);
        OpenMain();
        Run("call maincontroll ShowBooks 0", "click Demo Words");
        Wait(2);
        Assert.True(File.Exists(Storage("5/5.qxcc")));
        // Removing the local copy after the upload makes the second click fetch 5.qxcc from
        // storage, which logs Download finished.
        File.Delete(Path.Combine(Data, "5.qxcc"));
        Run("click Demo Words");
        Wait(2);
        Assert.Contains("Download finished.", Log);
        string show = Show();
        Assert.Contains("lb_SubChapter/Itmx_Chapter(Clone)/tbTitle: Chapter 01( 5 개)", show);
        // a result of someone not in the member list shows by id
        Assert.Contains("lb_SubChapter/Itmx_Chapter(Clone)/tbDesc: 정답률:90 | 1위 홍길동:90% - 2회 40pt | 2위 김민수:60% - 1회 20pt | 3위 demo7777:50% - 1회 10pt", show);
    }

    [Fact]
    public void ClassListShowsTheClassesAndGoesBack()
    {
        OpenMain();
        Run("call maincontroll ShowClassList");
        Wait(0.2);
        Assert.Contains("panels: modalbox", Show());
        Assert.Contains("lb_SubChapter/Itmx_Chapter(Clone)/tbTitle: 22", Show());
        Assert.Contains("lb_SubChapter/Itmx_Chapter(Clone)/tbTitle: 23", Show());
        Run("call maincontroll MainPanelShow");
        Assert.Contains("panels: mainpanel", Show());
    }

    [Fact]
    public void ClassBooksComeFromTheRealtimeDatabase()
    {
        // Keys 5 and 6 become class books, each shown by its code with the desc 교재코드명. The notes
        // key is never listed.
        Realtime("{\"demo\": {\"22\": {\"5\": {\"x\": 1}, \"6\": {\"x\": 1}, \"notes\": {\"x\": 1}}}}");
        OpenMain();
        Run("call maincontroll Refresh_RoomUsedBooks");
        Wait(0.5);
        string show = Show();
        Assert.Contains("lb_ClassBook/Itmx_vb(Clone)/vb_tbTitle: 5", show);
        Assert.Contains("lb_ClassBook/Itmx_vb(Clone)/vb_tbTitle: 6", show);
        Assert.Contains("lb_ClassBook/Itmx_vb(Clone)/vb_tbDesc: 교재코드명", show);
        Assert.DoesNotContain("notes", show);
    }

    [Fact]
    public void BattleRoomsAreListedAndEntered()
    {
        // room1 holds two entries under sans, shown as 2명. Clicking the room sets RoomName and
        // opens the modal box.
        Realtime("{\"demo\": {\"room1\": {\"sans\": {\"demo0900\": 1, \"demo1234\": 2}}}}");
        OpenMain();
        Run("call maincontroll Refreshroombattle");
        Wait(0.5);
        Assert.Contains("lb_room/Itmx_room(Clone)/tbTitle: room1", Show());
        Assert.Contains("lb_room/Itmx_room(Clone)/tbDesc: 2명", Show());
        Run("click room1");
        Wait(0.2);
        Assert.Equal("room1", GameGlobals.RoomName);
        Assert.Contains("panels: modalbox", Show());
    }

    [Fact]
    public void MonthChartHasThirtyOneDaysEndingWithToday()
    {
        OpenMain();
        Run("call maincontroll GetMonthResult");
        Wait(0.5);
        // GetMonthResult is called twice with a wait after each. The chart must then hold 31
        // values: thirty zeros, then 4 for today.
        Run("call maincontroll GetMonthResult");
        Wait(0.5);
        Assert.Matches(@"LChart: 31 values: (0 ){30}4\r?\n", Show());
    }

    [Fact]
    public void ChapterPreviewShowsAndHides()
    {
        Realtime(ClassResults);
        OpenMain();
        OpenBook();
        // magnishow true opens resultmagnify over the modal box with the chapter's title and
        // ranking; false closes it.
        Run("call Itmx_Chapter(Clone) magnishow true");
        Assert.Contains("panels: modalbox, resultmagnify", Show());
        Assert.Contains("resultmagnify/tbTitle: Chapter 01( 5 개)", Show());
        Assert.Contains("resultmagnify/tbDesc: 정답률:90 | 1위 홍길동", Show());
        Run("call Itmx_Chapter(Clone) magnishow false");
        Assert.DoesNotContain("resultmagnify", Show());
    }

    [Fact]
    public void ChapterButtonLoadsTheQuestionScene()
    {
        OpenChapter();
        Assert.Equal("mainqscene", EngineHost.ActiveScene);
        Assert.Equal("Chapter 01", GameGlobals.nNameIndex);
    }
}
