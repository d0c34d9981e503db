/*
 * Plays the demo chapter of book 5 in the question scene and checks each kind of question and what
 * the scene stores. Open reaches the first question, Answer clicks the right or the wrong one of
 * two choices, and Until lets frames run until a condition holds. Member reads a student's node
 * back from the realtime database file. Without kept notes the nine rows come in this order: word
 * step 0, the sentence, the multiple choice, the dictation, the typed word, then word steps 1 to
 * 4. Tests reach each one by calling NextQ from the start.
 */
using System.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class QuestionTests : GameTest
{
    public QuestionTests(ServerFixture f) : base(f) { }

    /// <summary>Opens the demo chapter as a user does and waits for its first question.</summary>
    Qcontroller Open()
    {
        OpenChapter();
        var qc = Find<Qcontroller>("Qcontroller");
        // Returns only once TvQmain has text, which the first question sets. Until fails the test
        // if that takes more than 8 game seconds.
        Until(() => qc.TvQmain.text != "");
        return qc;
    }

    /// <summary>Lets the frames run until the condition holds (at most the given game seconds, run faster by speed).</summary>
    static void Until(Func<bool> done, double seconds = 8, float speed = 1f)
    {
        // Checks before each 0.1 second step and once more at the end. With seconds 16 that is at
        // most 160 steps, and a condition never met fails on the final assert.
        for (double t = 0; t < seconds && !done(); t += 0.1) Wait(0.1, speed);
        Assert.True(done());
    }

    /// <summary>A member's node of the demo chapter in the realtime database file.</summary>
    static JToken Member(string memId)
    {
        var db = JObject.Parse(File.ReadAllText(Path.Combine(Firebase.FirebaseApp.StandInFolder, "database.json")));
        // Each ?[] gives null when a level is missing, so a member with nothing recorded yields
        // null.
        return db["demo"]?["22"]?["5"]?["Chapter 01"]?[memId];
    }

    static void Answer(Qcontroller qc, bool right) =>
        Run("click ChoiceButton" + (right ? qc.m_nowAns : (3 - int.Parse(qc.m_nowAns)).ToString()));

    [Fact]
    public void StartLoadsTheChapterKeepsWrongAnswersAfterThreeRepeatsMakesSoundsAndLogsInTheClass()
    {
        // repeatcnt 3 for demo0900 is the case in which the wrong-answer notes are kept and
        // tb3cntinfo shows.
        Realtime("{\"demo\": {\"22\": {\"5\": {\"Chapter 01\": {\"demo0900\": {\"per\": 50, \"repeatcnt\": 3, \"getpt\": 40}}}}}}");
        // Builds a notes file in the format MemoryFileSave writes, with two rows of odabcnt 16:
        // one for the word question and one for the multiple-choice question.
        var notes = new DataTable("Table");
        notes.Columns.Add("Qidx", typeof(double));
        notes.Columns.Add("odabcnt", typeof(double));
        notes.Columns.Add("regdate", typeof(string));
        notes.Columns.Add("editdate", typeof(string));
        // Qtype 0 sorts before 2, so row 0 is the word question and row 1 the multiple-choice one.
        DataTable kept = Sql("qdb", "SELECT idx FROM bookdata WHERE bookcode = 5 AND Qtype IN (0, 2) ORDER BY Qtype");
        string word = (string)kept.Rows[0][0], choice = (string)kept.Rows[1][0];
        notes.Rows.Add(double.Parse(word), 16.0, "2024-01-01", "");
        notes.Rows.Add(double.Parse(choice), 16.0, "2024-01-01", "");
        new MemoryFileSave().Save(Path.Combine(Data, "5-demo0900.odinf"), notes);
        // The choice row gets an image the media folder has and a sound it lacks, so one download
        // succeeds and the other gets the 404 page.
        Sql("qdb", "UPDATE bookdata SET img = 'fruit.png', snd = 'lost.mp3' WHERE idx = " + choice);
        byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 4, 0, 0, 0, 3, 8, 2 };
        Directory.CreateDirectory(Path.Combine(Server.MediaDir, "5"));
        File.WriteAllBytes(Path.Combine(Server.MediaDir, "5", "fruit.png"), png);

        Qcontroller qc = Open();

        Assert.True(qc.tb3cntinfo.gameObject.activeSelf);
        // the word row and the multiple-choice row are kept, the word row in five steps
        Assert.Equal(6, qc.AllQuestionTable.Rows.Count);
        Assert.Equal(new[] { word, choice }, qc.AllQuestionTable.AsEnumerable().Select(r => r["idx"].ToString()).Distinct());
        Assert.Contains("챕터 네임= Chapter 01 개수 : 6", Log);
        // Both sounds of the word row are expected in the book media folder, the second named with
        // a k before the idx.
        string sound = Path.Combine(GameGlobals.bookmediaPath, word + ".mp3"), korean = Path.Combine(GameGlobals.bookmediaPath, "k" + word + ".mp3");
        Until(() => File.Exists(sound) && File.Exists(korean));
        // the media server's image is downloaded; its 404 page for a missing sound is not kept
        Assert.Equal(png, File.ReadAllBytes(Path.Combine(GameGlobals.bookmediaPath, "fruit.png")));
        Assert.False(File.Exists(Path.Combine(GameGlobals.bookmediaPath, "lost.mp3")));
        Assert.True(new FileInfo(korean).Length > 0);
        // a download that fails leaves no file, so the next start tries again
        var more = new System.Data.DataTable();
        foreach (string c in new[] { "idx", "Qtype", "Que", "Ans", "snd", "img" }) more.Columns.Add(c);
        more.Rows.Add(99, 2, "q", "1", "", "more.png");
        var cb = qc.GetComponentInParent<csBookFilehandle>();
        cb.mediaurl = "http://127.0.0.1:1/media/";
        bool done = false;
        // mediaDn runs as a coroutine on qc and reports through the callback, which sets done
        // whatever ok is.
        qc.StartCoroutine(cb.mediaDn(5, more, ok => done = true));
        Until(() => done);
        Assert.False(File.Exists(Path.Combine(GameGlobals.bookmediaPath, "more.png")));
        string show = Show();
        // All three members get a holder slot by mem_id. The first question shows apple, with six
        // questions left.
        Assert.Contains("holder/demo0900/tbmem_nickname: 홍길동", show);
        Assert.Contains("holder/demo1234/tbmem_nickname: 김민수", show);
        Assert.Contains("holder/demo1670/tbmem_nickname: 이영희", show);
        Assert.Contains("Qcontroller/TvQmain: apple", show);
        Assert.Contains("Qcontroller/tbstatus: 1/6(남은문제:6)", show);
    }

    [Fact]
    public void WordModeAsksTheWordInFiveSteps()
    {
        Qcontroller qc = Open();
        // only the word row is repeated for steps 1 to 4
        Assert.Equal(9, qc.AllQuestionTable.Rows.Count);
        // The prompt is English at step 0, Korean at steps 1, 2 and 4, and empty at step 3.
        string[] prompts = { "apple", "사과", "사과", "", "사과" };
        for (int step = 0; step < 5; step++)
        {
            Assert.Equal(prompts[step], qc.TvQmain.text);
            // the main image shows for the word, picture and video steps
            Assert.Equal(step % 2 == 0, qc.imgmain.activeSelf);
            scrcard right = qc.m_nowAns == "1" ? qc.m_card1 : qc.m_card2;
            // The right card carries the Korean word at step 0 and the English word after that.
            Assert.Equal(step == 0 ? "사과" : "apple", right.frontText.text);
            Answer(qc, true);
            Assert.True(qc.CorrectImage.activeSelf);
            // Each right answer adds 10 points, so after step 2 the score reads 3/3(100%) 30pt.
            Assert.StartsWith($"{step + 1}/{step + 1}(100%) {10 * (step + 1)}pt", qc.ScoreText.text);
            // After step 0, five NextQ calls pass the sentence, choice, dictation and typed
            // questions and reach step 1. Later steps follow one another directly.
            for (int i = 0; i < (step == 0 ? 5 : 1); i++) Run("call Qcontroller NextQ");
        }
    }

    [Fact]
    public void SentenceIsBuiltChunkByChunk()
    {
        Qcontroller qc = Open();
        Run("call Qcontroller NextQ");
        // One NextQ reaches the sentence, whose English chunks start hidden as underscores under
        // the Korean line.
        Assert.Equal("나는 빨간 사과가 있다\n__ _____ ____________ ", qc.TvQmain.text);
        Answer(qc, false);
        // A wrong chunk costs 12 points and leaves the first blank unfilled, so the question stays
        // on that chunk.
        Assert.StartsWith("0/1(0%) -12pt", qc.ScoreText.text);
        Assert.StartsWith("나는 빨간 사과가 있다\n__ ", qc.TvQmain.text);
        Answer(qc, true);
        Assert.StartsWith("나는 빨간 사과가 있다\nI  _____ ", qc.TvQmain.text);
        Answer(qc, true);
        Answer(qc, true);
        Assert.Contains("I  have  a red apple. ", qc.TvQmain.text);
        Assert.Contains("have: 가지다", qc.TvQmain.text);
        // Two of the three chunks were right on the first pick, so 2/3 shows as 67%.
        Assert.Equal("정답률:67%", qc.m_card2.BackText.text);
        Wait(0.5);
        // one wrong pick in three chunks is below 80%
        Assert.Equal("X", (string)Member("demo0900")["sans"]["1"]);
    }

    [Fact]
    public void MultipleChoiceShowsTheNumberedOptionsOnCards()
    {
        Qcontroller qc = Open();
        // Two NextQ calls reach the multiple-choice question. Its answer is 2, so card 2's back
        // reads O.
        Run("call Qcontroller NextQ", "call Qcontroller NextQ");
        Assert.Equal("Which is a fruit?\n", qc.vdoText.text);
        Assert.Equal(new[] { "dog", "apple", "car" }, new[] { qc.m_card1, qc.m_card2, qc.m_card3 }.Select(c => c.frontText.text));
        Assert.True(qc.m_card3.gameObject.activeSelf);
        Assert.False(qc.m_card4.gameObject.activeSelf);
        Assert.Equal("O", qc.m_card2.BackText.text);
        Run("click ChoiceButton2");
        Assert.True(qc.CorrectImage.activeSelf);
        Assert.Contains("2\r\napple is a fruit", qc.TvQmain.text);
        Assert.StartsWith("1/1(100%)", qc.ScoreText.text);
    }

    [Fact]
    public void DictationRebuildsTheSentenceWordByWord()
    {
        Qcontroller qc = Open();
        // Three NextQ calls reach the dictation, where each word's blank is as long as the word.
        for (int i = 0; i < 3; i++) Run("call Qcontroller NextQ");
        Assert.Equal("_ ___ ______ _____ ____ \n나는 매일 사과를 먹는다\n", qc.TvQmain.text);
        string[] words = { "I", "eat", "apples", "every", "day." };
        foreach (string word in words)
        {
            // One of the two cards always carries the next word in order, so five right answers
            // rebuild the whole sentence.
            Assert.Equal(word, (qc.m_nowAns == "1" ? qc.m_card1 : qc.m_card2).frontText.text);
            Answer(qc, true);
        }
        Assert.StartsWith("I eat apples every day. ", qc.TvQmain.text);
        Assert.Contains("every day: 매일", qc.TvQmain.text);
        Wait(0.5);
        // Question index 3 is recorded as O for demo0900.
        Assert.Equal("O", (string)Member("demo0900")["sans"]["3"]);
    }

    [Fact]
    public void TypedAnswerIsCheckedAndEmptyInputMovesOn()
    {
        Qcontroller qc = Open();
        for (int i = 0; i < 4; i++) Run("call Qcontroller NextQ");
        // Four NextQ calls reach the typed word. A wrong entry costs 30 points here, against 12
        // for a sentence chunk.
        Run("type inputStuAns ca");
        Assert.True(qc.WrongImage.activeSelf);
        Assert.StartsWith("0/1(0%) -30pt", qc.ScoreText.text);

        // Opening again starts the chapter afresh, so the right entry is scored from zero.
        qc = Open();
        for (int i = 0; i < 4; i++) Run("call Qcontroller NextQ");
        Assert.Equal("Type the word for 고양이", qc.TvQmain.text);
        Run("type inputStuAns cat");
        Assert.True(qc.CorrectImage.activeSelf);
        Assert.Contains("cat\r\ncat: 고양이", qc.TvQmain.text);
        Assert.StartsWith("1/1(100%) 10pt", qc.ScoreText.text);
        // An empty entry logs Main Input Empty and moves on to question 6 of 9, word step 1. Eight
        // remain because one was answered.
        Run("type inputStuAns ");
        Assert.Contains("Main Input Empty", Log);
        Assert.Equal("6/9(남은문제:8)", qc.tbstatus.text);
        Assert.Equal("사과", qc.TvQmain.text);
    }

    [Fact]
    public void AnswerTimerExpiryMovesOn()
    {
        Qcontroller qc = Open();
        // Runs for up to 16 game seconds at speed 8 until Qplaying turns false, when the first
        // question's answer time runs out.
        Until(() => !qc.Qplaying, 16, 8);
        // the timed-out question is the one marked wrong, with its own answer shown
        Assert.Equal(0, qc.QuestionIndex);
        Assert.Contains("학생정답정답을 입력하지 않았습니다.", Log);
        Assert.Equal("1", qc.AllQuestionTable.Rows[0]["X"].ToString());
        Assert.Equal("apple\r\n사과\r\na fruit", qc.TvQmain.text);
        Assert.StartsWith("0/1(0%)", qc.ScoreText.text);
        // Then waits up to 6 more seconds until the next question starts playing by itself.
        Until(() => qc.Qplaying, 6, 8);
        Assert.Equal(1, qc.QuestionIndex);
        Assert.Contains("Qcontroller/tbstatus: 2/9", Show());
        Assert.StartsWith("나는 빨간 사과가 있다", qc.TvQmain.text);
        // The unanswered question is recorded as X at index 0.
        Assert.Equal("X", (string)Member("demo0900")["sans"]["0"]);
    }

    [Fact]
    public void KeypadsLogInByTheLastFourDigitsAndAnswer()
    {
        Qcontroller qc = Open();
        // Four keys sent from pad1 log that pad in as demo1234's nickname. The next key from pad1
        // is taken as its answer and shows as 2.
        foreach (string key in new[] { "8", "9", "10", "11" }) Run("call keyreciever Rawinput pad1:" + key);
        Assert.Contains("holder/pad1/tbmem_nickname: 김민수", Show());
        Run("call keyreciever Rawinput pad1:9");
        Assert.Contains("holder/pad1/tbstuinput: 2", Show());

        // Typing 5555 in tbdebugbox and calling Testkb adds demo5555 to dicuser, in holder slot
        // 11.
        Run("type tbdebugbox 5555", "call keyreciever Testkb");
        Assert.Contains("holder/11/tbmem_nickname: 박지성", Show());
        Assert.True(qc.cakr.dicuser.ContainsKey("demo5555"));

        // testinput answers for demo1670. After the wait, the answer 3 is in the realtime file
        // under sans 0.
        Run("type testinput 3");
        Wait(0.5);
        Assert.Contains("holder/demo1670/tbstuinput: 3", Show());
        Assert.Equal("3", (string)Member("demo1670")["sans"]["0"]);
    }

    [Fact]
    public void OthersAnswersAndRecordedPointsAreShown()
    {
        // Before the chapter opens, demo1234 already has 40 points recorded and an answer of 2 at
        // index 0.
        Realtime("{\"demo\": {\"22\": {\"5\": {\"Chapter 01\": {\"demo1234\": {\"getpt\": 40, \"per\": 80, \"repeatcnt\": 1, \"sans\": {\"0\": \"2\"}}}}}}}");
        Qcontroller qc = Open();
        Assert.Contains("holder/demo1234/tb_getpt: 40pt", Show());
        // The O from testinput counts as right for demo1670, so its score becomes 1 and its
        // correct image shows. demo1234's recorded 2 shows with the wrong image.
        Run("type testinput O");
        Answer(qc, true);
        Wait(0.6);
        string show = Show();
        Assert.Contains("holder/demo1670/tb_score: 1", show);
        Assert.True(qc.cakr.dicuser["demo1670"].correctImage.activeSelf);
        Assert.Contains("holder/demo1234/tbstuinput: 2", show);
        Assert.True(qc.cakr.dicuser["demo1234"].wrongImage.activeSelf);
        // One right answer records 10 points for demo0900.
        Assert.Equal(10.0, (double)Member("demo0900")["getpt"]);
    }

    [Fact]
    public void RecordedPointsOfEveryStudentAreReadWithTheAnswers()
    {
        Qcontroller qc = Open();
        // two classmates' devices record their points after the chapter opened
        qc.RealtimeDb.InputGetPoint("demo", "22", 5, "Chapter 01", "demo1234", 40);
        qc.RealtimeDb.InputGetPoint("demo", "22", 5, "Chapter 01", "demo1670", 20);
        Wait(0.3);
        // The holder is read after an answer and a wait, and both recorded points must show by
        // then.
        Answer(qc, true);
        Wait(0.6);
        string show = Show();
        Assert.Contains("holder/demo1234/tb_getpt: 40pt", show);
        Assert.Contains("holder/demo1670/tb_getpt: 20pt", show);
    }

    [Fact]
    public void ResultViewCountsTheKeypadChoices()
    {
        Qcontroller qc = Open();
        // the multiple-choice question, whose answer is 2
        Run("call Qcontroller NextQ", "call Qcontroller NextQ");
        // The question gets three picks: demo1670 picks 1 through testinput, demo1234 answers by
        // keypad key 9, and this player clicks 2. result1 then holds 1 of 3, shown as 33%, and
        // result2 holds two picks.
        Run("type testinput 1", "call keyreciever Rawinput demo1234:9", "click ChoiceButton2", "call Qcontroller showresultview");
        string show = Show();
        Assert.Contains("Resultview", show.Split('\n').Last(l => l.StartsWith("panels:")));
        Assert.Contains("result1/tbselectcnt: 1명", show);
        Assert.Contains("result1/tbselectpercent: 33%", show);
        Assert.Contains("result2/tbselectcnt: 2명", show);
        Assert.Contains("result3/tbselectcnt: 0명", show);
        // No fifth result item is built for this question.
        Assert.DoesNotContain("result5/", show);
        Assert.True(Find<csresultitem>("result2").oimg.activeSelf);
        Assert.True(Find<csresultitem>("result1").ximg.activeSelf);
        // The keypad answer scores demo1234, while demo1670's pick of 1 scores nothing.
        Assert.Contains("holder/demo1234/tb_score: 1", show);
        Assert.Contains("holder/demo1670/tb_score: 0", show);
    }

    [Fact]
    public void FinishShowsTheReportAndSavesTheChapterResult()
    {
        Qcontroller qc = Open();
        Answer(qc, true);
        // PreQ on the first question wraps to the last one, index 8. When its time runs out under
        // Wait(16, 8), the chapter ends.
        Run("call Qcontroller PreQ");
        Assert.Equal(8, qc.QuestionIndex);
        Wait(16, 8);
        string show = Show();
        Assert.Contains("StatusPanel", show.Split('\n').Last(l => l.StartsWith("panels:")));
        Assert.DoesNotContain("MainCanvas", show.Split('\n').Last(l => l.StartsWith("panels:")));
        var report = Find<crReportWindows>("StatusPanel");
        // Only the one answered question counts: 1/1 for 10 points, first of the three students in
        // the class.
        Assert.Equal("1/1(100%) 10pt", report.tbScore.text);
        Assert.Equal("1위 전체 3명", report.tbRank.text);
        Wait(0.5);
        // The realtime node gets per 100 and repeatcnt 1 for this finished run.
        Assert.Equal(100, (int)Member("demo0900")["per"]);
        Assert.Equal(1, (int)Member("demo0900")["repeatcnt"]);
        // the report's way out loads main, which saves the result and sends the points
        Run("click btExit");
        Wait(1.5);
        var saved = Sql("userstore", "SELECT OCnt, TCnt FROM result WHERE getpoint = 10 AND NameIndex = 'Chapter 01'");
        Assert.Equal(new object[] { "1", "1" }, saved.Rows.Cast<DataRow>().Single().ItemArray);
        // 1210 is the 1,200 that main shows at start plus the 10 points of this chapter.
        Assert.Equal("1210", Sql("engcamp", "SELECT point FROM user WHERE id = 'demo0900'").Rows[0][0]);
    }

    [Fact]
    public void NextAndPreviousMoveBetweenQuestionsAndShowAnsweredOnes()
    {
        Qcontroller qc = Open();
        Answer(qc, true);
        Run("call Qcontroller NextQ");
        // After one answer, 8 of 9 remain.
        Assert.Equal("2/9(남은문제:8)", qc.tbstatus.text);
        Run("call Qcontroller PreQ");
        // PreQ shows the answered question again, with its answer and the correct image.
        Assert.Equal("apple\r\n사과\r\na fruit", qc.TvQmain.text);
        Assert.True(qc.CorrectImage.activeSelf);
        // PreQ on the first question wraps to 9/9, and NextQ on the last wraps back to 1/9.
        Run("call Qcontroller PreQ");
        Assert.Equal("9/9(남은문제:8)", qc.tbstatus.text);
        Run("call Qcontroller NextQ");
        Assert.Equal("1/9(남은문제:8)", qc.tbstatus.text);
    }

    [Fact]
    public void LeavingSavesTheWrongAnswersAndLoadsMain()
    {
        Qcontroller qc = Open();
        // After a wrong first answer, leaving writes that question's idx to the notes file with
        // odabcnt 16, the same count the first test seeds.
        Answer(qc, false);
        Run("click btExit");
        Wait(1.5);
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<maincontroll>());
        DataTable notes = null;
        new MemoryFileSave().Load(Path.Combine(Data, "5-demo0900.odinf"), ref notes);
        Assert.Equal(qc.AllQuestionTable.Rows[0]["idx"].ToString(), notes.Rows[0]["Qidx"].ToString());
        Assert.Equal("16", notes.Rows[0]["odabcnt"].ToString());
    }

    [Fact]
    public void WrongAnswerNotesGoToTheServerAndPointsAreSent()
    {
        Qcontroller qc = Open();
        Answer(qc, false);
        // the notes were saved locally once, as leaving does, and read again, as opening the book does
        GameGlobals.co.SaveOdab_Local(5);
        GameGlobals.co.ReadOdab(5);
        DataTable notes = GameGlobals.co.Dt_OdabAll;
        // ServerSaveOdab writes to odabjson in imtstore, while ReadOdab_FromServer reads the row
        // inserted into imtmssql. The read therefore yields Qidx 3 and not the idx that was sent.
        GameGlobals.co.ServerSaveOdab(5, ref notes);
        // GetSql_memPoint with 10 and 5 sets mem_Point 10 and mem_OnPoint 5 on demo0900's member
        // row, and a successful send logs 포인트 보내기 완수.
        qc.ShotPoint(qc.GetSql_memPoint("demo0900", 10, 5));
        Sql("imtmssql", "INSERT INTO odabjson (userid, bookcode, odabdata) VALUES ('demo0900', 5, '[{\"Qidx\": 3.0, \"odabcnt\": 16.0}]')");
        GameGlobals.co.ReadOdab_FromServer(5);
        Wait(1);
        DataTable saved = Sql("imtstore", "SELECT userid, bookcode, odabdata FROM odabjson");
        Assert.Equal("demo0900", saved.Rows[0]["userid"]);
        Assert.Equal("5", saved.Rows[0]["bookcode"]);
        // The notes JSON writes Qidx as a double, so an idx n appears as n.0.
        Assert.Contains($"\"Qidx\": {qc.AllQuestionTable.Rows[0]["idx"]}.0", (string)saved.Rows[0]["odabdata"]);
        Assert.Equal("3", GameGlobals.co.Dt_OdabAll.Rows[0]["Qidx"].ToString());
        DataTable points = Sql("imtmssql", "SELECT mem_Point, mem_OnPoint FROM _members_ WHERE mem_id = 'demo0900'");
        Assert.Equal(new object[] { "10", "5" }, points.Rows[0].ItemArray);
        Assert.Contains("포인트 보내기 완수", Log);
    }

    [Fact]
    public void WrongAnswerShakesFlipsAndPlaysVideo()
    {
        Qcontroller qc = Open();
        Transform cam = qc.maincamera.transform;
        Vector3 origin = cam.localPosition;
        // The next card starts at ChoiceLayer3's position.
        Assert.True(qc.m_nextcard.transform.position == qc.ChoiceLayer3.transform.position);
        Answer(qc, false);
        // A wrong answer plays expo and moves the camera within 0.05 seconds.
        Assert.True(qc.expo.isPlaying);
        Wait(0.05);
        Assert.False(cam.localPosition == origin);
        // a second shake while the first runs still ends where the camera rests
        qc.shakecamera1.ShakeStart();
        Wait(1);
        Assert.True(cam.localPosition == origin);
        // After the wrong answer, card 1 ends flipped at rotation (180, 0, 180), within one
        // degree.
        Assert.True(Quaternion.Angle(qc.m_card1.transform.localRotation, Quaternion.Euler(180, 0, 180)) < 1f);

        // GiFView with an mp4 URL opens vdopanel and plays that URL in the VideoPlayer on vdomain.
        Run("call Qcontroller GiFView http://127.0.0.1/clip.mp4");
        var video = qc.vdomain.GetComponent<UnityEngine.Video.VideoPlayer>();
        Assert.Contains("vdopanel", Show().Split('\n').Last(l => l.StartsWith("panels:")));
        Assert.True(video.isPlaying);
        Assert.Equal("http://127.0.0.1/clip.mp4", video.url);
    }
}
