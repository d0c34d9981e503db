/*
 * Scene-level tests built on the GameTest base. Run sends commands such as load and call, Wait
 * lets time pass, Show gives a text dump of what is displayed, and Log gathers log output.
 * Firebase calls are served from files in a local folder, so tests seed storage or the realtime
 * database there and read database.json back to check what the scene wrote.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SampleTests : GameTest
{
    public SampleTests(ServerFixture f) : base(f) { }

    /// <summary>
    /// Parses the realtime database as stored in database.json after the scene's writes.
    /// </summary>
    JObject Database() => JObject.Parse(File.ReadAllText(Path.Combine(Firebase.FirebaseApp.StandInFolder, "database.json")));

    /// <summary>
    /// Polls the log every 0.1 s for up to 30 tries, about 3 s in all, then asserts and prints the
    /// whole log if the line never appeared.
    /// </summary>
    void WaitFor(string line)
    {
        for (int i = 0; i < 30 && !Log.Contains(line); i++) Wait(0.1);
        Assert.True(Log.Contains(line), Log);
    }

    /// <summary>
    /// Reads the number after "ValueDisplayN: " from the dump; if there is no match, the empty
    /// group makes int.Parse throw a FormatException.
    /// </summary>
    static int Value(string show, int i) => int.Parse(Regex.Match(show, "ValueDisplay" + i + ": (\\d+)").Groups[1].Value);

    [Fact]
    public void GameManagerStartsPausesStopsTheTimersAndShowsFinished()
    {
        Run("load samples", "call GameManager StartTimer");
        Assert.Contains("GameManager/text: Start", Show());
        // Timer 1 runs to 3 s and timer 2 to 5 s. Pausing freezes both, stopping resets both to
        // zero, and about 3.6 s after a restart timer 1 is full, timer 2 still runs and Finished
        // is shown.
        Wait(1, 4f);
        Run("call GameManager PauseTimer");
        Assert.Matches(@"CircularTimer1: [\d.]+/3\.0s\n", Show());
        Assert.DoesNotContain("running", Show());
        Assert.Contains("GameManager/text: Pause", Show());
        Run("call GameManager StopTimer");
        Assert.Contains("CircularTimer1: 0.0/3.0s", Show());
        Assert.Contains("CircularTimer2: 0.0/5.0s", Show());
        Assert.Contains("GameManager/text: Stop", Show());
        Run("call GameManager StartTimer");
        Wait(3.6, 4f);
        string show = Show();
        Assert.Contains("CircularTimer1: 3.0/3.0s", show);
        Assert.Matches(@"CircularTimer2: [\d.]+/5\.0s running", show);
        Assert.Contains("GameManager/text: Finished", show);
    }

    [Fact]
    public void DisplayFpsShowsTheFrameRate()
    {
        Run("load samples");
        Wait(1.3);
        Match m = Regex.Match(Show(), @"DisplayFPS/text: FPS : (\d+), FrameTime : [\d.]+ ms");
        Assert.True(m.Success, Show());
        // The frame rate must fall between 10 and 200 frames per second.
        Assert.InRange(int.Parse(m.Groups[1].Value), 10, 200);
    }

    [Fact]
    public void ValueDisplaysGrowExceptSevenAndEightNineStayEqual()
    {
        Run("load samples");
        Wait(1.5);
        string show = Show();
        // After 1.5 s displays 0 to 6 have grown in total, display 7 is still 0, and displays 8
        // and 9 show the same value.
        Assert.True(Enumerable.Range(0, 7).Sum(i => Value(show, i)) > 0, show);
        Assert.Equal(0, Value(show, 7));
        Assert.Equal(Value(show, 8), Value(show, 9));
    }

    [Fact]
    public void LeavingTheScoutStateHidesTheScout()
    {
        Run("load samples");
        Assert.Contains("panels: scout", Show());
        // Switching the scout to any other state removes it from the dump.
        Run("call scout Play other");
        Assert.DoesNotContain("scout", Show());
    }

    [Fact]
    public void TestDnDownloadsTheStoredBookOrSaysItIsMissing()
    {
        Run("load main");
        Wait(0.5);
        // With nothing stored, TestDn reports False and writes no 0.qxcc. Once 1818.qxcc exists in
        // the bucket folder, TestDn copies its content into 0.qxcc under Data.
        Run("call maincontroll TestDn");
        WaitFor("TestDn -> False");
        Assert.Contains("파일이 없으요~", Log);
        Assert.False(File.Exists(Path.Combine(Data, "0.qxcc")));

        string stored = Path.Combine(Firebase.FirebaseApp.StandInFolder, "storage", "trainer-bucket.example", "1818", "1818.qxcc");
        Directory.CreateDirectory(Path.GetDirectoryName(stored));
        File.WriteAllText(stored, "book 1818");
        Run("call maincontroll TestDn");
        WaitFor("TestDn -> True");
        Assert.Equal("book 1818", File.ReadAllText(Path.Combine(Data, "0.qxcc")));
    }

    [Fact]
    public void RecordStoreWritesAndReadsTheRealtimeDatabase()
    {
        // The database is seeded with one room answer so that ReadRoom has data to return.
        Realtime("{\"demo\": {\"room1\": {\"sans\": {\"demo1234\": \"2\"}}}}");
        Run("load login");
        Wait(0.2);
        Run("call firebase OnClickSave");
        Wait(0.3);
        // Six max-score calls are made, yet top5scores keeps exactly five entries, all from the
        // test email.
        for (int i = 0; i < 6; i++) Run("call firebase OnClickMaxScores");
        Run("call firebase OnClickOrderBy",
            "call firebase Sans demo 22 5 \"Chapter 01\" demo0900 3 b",
            "call firebase InputGetPoint demo 22 5 \"Chapter 01\" demo0900 40",
            "call firebase ReadRoom demo room1");
        Wait(0.5);
        // Each call's write is checked in the stored database: the edited user name and score of
        // 100 under the score key, the answer b at index 3 and 40 points under the chapter path,
        // and the room data in the log.
        JObject db = Database();
        JToken user = db["users"]["testUserId"];
        Assert.Equal("editedTestUserName", (string)user["username"]);
        Assert.Equal(100, (int)user["score"]);
        string key = (string)user["scoreKey"];
        Assert.Equal(100, (int)db["scores"][key]);
        Assert.Equal(100, (int)db["user-scores"]["testUserId"][key]);
        Assert.Equal("혼길동", (string)db["users"]["su1"]["username"]);
        List<JToken> top = db.SelectTokens("top5scores.*").ToList();
        Assert.Equal(5, top.Count);
        Assert.All(top, s => Assert.Equal("testEmail", (string)s["email"]));
        JToken mine = db["demo"]["22"]["5"]["Chapter 01"]["demo0900"];
        Assert.Equal("b", (string)mine["sans"]["3"]);
        Assert.Equal(40, (double)mine["getpt"]);
        Assert.Contains("ReadRoom -> {\"demo1234\":\"2\"}", Log);
        Assert.DoesNotContain("Exception", Log);
        Assert.DoesNotContain("no method", Log);
        Assert.DoesNotContain("IsFaulted:True", Log);
        Assert.Contains("OnClickMaxScores::IsCompleted:True", Log);
    }
}
