/*
 * Unit tests that call each helper directly with small in-memory tables. They cover the SQL
 * builder, the point SQL, table files, wrong-answer tracking, sentence chunking, option shuffling
 * and book files. Several tests share static fields on GameGlobals (RootPath, mem_id,
 * PreSchoolId_idxTot, dtQAll), so each test sets the fields it reads before it builds the object
 * under test. TempDir gives every test that writes files its own empty folder, so saved files
 * never collide between tests.
 */
using System.Data;
using System.Globalization;
using System.Xml;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Builds a folder name under the system temp path from a GUID in N format (32 hex digits, no
    /// dashes) and creates it, so each caller starts from an empty directory.
    /// </summary>
    static string TempDir()
    {
        string d = Path.Combine(Path.GetTempPath(), "rt" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(d);
        return d;
    }

    [Fact]
    public void SqlMakerQuotesAndFormatsValuesAndClearsItsList()
    {
        // numbers are written the same on a system whose decimal mark is a comma
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // Items keep insertion order, but the expected INSERT lists cnt last: setting an existing
        // key again moves it to the end, and RemoveItem drops gone entirely.
        var m = new csSqlMaker("member");
        m.SetItem("name", "O'Brien");
        m.SetItem("regdate", "NOW()");
        m.SetItem("born", new DateTime(2024, 3, 5, 14, 7, 9));
        m.SetItem("edit", new DateTime(1900, 1, 1, 10, 0, 0));
        m.SetItem("ok", true);
        m.SetItem("no", false);
        m.SetItem("cnt", 7);
        m.SetItem("rate", 2.5);
        m.SetItem("big", 12345678901234567L);
        m.SetItem("memo", null);
        m.SetItem("gone", "x");
        m.RemoveItem("gone");
        m.SetItem("cnt", 8);
        // Expected formatting: single quotes are doubled, NOW() becomes now(), and a 1900-01-01
        // date also becomes now(). Other dates are cast as yyyy-MM-dd HH:mm:ss, booleans become 1
        // and 0, null becomes NULL, and 2.5 keeps a dot even under the German culture set above.
        Assert.Equal("Insert into member (name, regdate, born, edit, ok, no, rate, big, memo, cnt) VALUES "
            + "('O''Brien', now(), CAST('2024-03-05 14:07:09' AS datetime), now(), 1, 0, 2.5, 12345678901234567, NULL, 8);", m.Get_InsertSql());
        // A second call returns an empty string, so Get_InsertSql empties the item list once it
        // has built the statement.
        Assert.Equal("", m.Get_InsertSql());

        var u = new csSqlMaker("member", "id = 'a'");
        // With no items set, the UPDATE builder returns an empty string rather than a statement
        // with an empty Set clause.
        Assert.Equal("", u.Get_UpdateSql());
        u.SetItem("name", "it's");
        u.SetItem("pt", 3);
        Assert.Equal("Update member Set name = 'it''s', pt = 3 Where (id = 'a');", u.Get_UpdateSql());
        u.SetItem("pt", 4);
        // The test expects an empty string here even though pt was set again after the first
        // UPDATE.
        Assert.Equal("", u.Get_UpdateSql());

        // a row's NULL Boolean or DateTime cell takes the new value into the SQL
        var t = new DataTable();
        t.Columns.Add("ok", typeof(bool));
        t.Columns.Add("born", typeof(DateTime));
        DataRow r = t.Rows.Add(DBNull.Value, DBNull.Value);
        var withRow = new csSqlMaker("member", "id = 'a'", r);
        withRow.SetItem("ok", true);
        withRow.SetItem("born", new DateTime(2024, 3, 5, 14, 7, 9));
        Assert.Equal("Update member Set ok = 1, born = CAST('2024-03-05 14:07:09' AS datetime) Where (id = 'a');", withRow.Get_UpdateSql());
        Assert.Equal(true, r["ok"]);

        // A builder with no where clause, and one with an empty table name, both return an empty
        // string instead of SQL.
        var noWhere = new csSqlMaker("member");
        noWhere.SetItem("pt", 1);
        Assert.Equal("", noWhere.Get_UpdateSql());
        var noTable = new csSqlMaker("", "id = 1");
        noTable.SetItem("pt", 1);
        Assert.Equal("", noTable.Get_UpdateSql());
        Assert.Equal("", noTable.Get_InsertSql());
    }

    [Fact]
    public void TotPointSqlNeedsASchoolAndPointsAndGivesTenPercentLemon()
    {
        // SetTotPoint_Getsql returns an empty string when PreSchoolId_idxTot is 0 or when the
        // points are 0; SQL is built only when both are non-zero.
        var t = new csTotpoint();
        GameGlobals.PreSchoolId_idxTot = 0;
        Assert.Equal("", t.SetTotPoint_Getsql("kim", 50));
        GameGlobals.PreSchoolId_idxTot = 3;
        Assert.Equal("", t.SetTotPoint_Getsql("kim", 0));
        // Worked example: 50 points adds 50 to point, daypoint, monthpoint and imtpoint and adds 5
        // to lemon (ten percent), and the quote in the id is doubled in the where clause.
        Assert.Equal("update user  set point = ifnull(point,0) + 50,  daypoint = ifnull(daypoint,0) + 50, "
            + "monthpoint = ifnull(monthpoint,0) + 50,  lemon = ifnull(lemon,0) + 5, imtpoint = ifnull(imtpoint,0) + 50 "
            + "where power = 'student' and  id = 'o''kim';", t.SetTotPoint_Getsql("o'kim", 50));
    }

    [Fact]
    public void MemoryFileSaveRoundTripsAndCleansUpBadFiles()
    {
        // Save writes a table to a file and Load reads it back through its ref parameter, keeping
        // column names, column types and row values, including quotes and non-Latin text.
        string dir = TempDir();
        var mfs = new MemoryFileSave();
        var src = new DataTable("odab");
        src.Columns.Add("Qidx", typeof(double));
        src.Columns.Add("cnt", typeof(int));
        src.Columns.Add("name", typeof(string));
        src.Rows.Add(1.5, 16, "a'b");
        src.Rows.Add(2, -1, "한글");
        string p = Path.Combine(dir, "a.inf");
        mfs.Save(p, src);
        DataTable got = null;
        mfs.Load(p, ref got);
        Assert.Equal(new[] { "Qidx", "cnt", "name" }, got.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { typeof(double), typeof(int), typeof(string) }, got.Columns.Cast<DataColumn>().Select(c => c.DataType));
        Assert.Equal(2, got.Rows.Count);
        Assert.Equal(new object[] { 1.5, 16, "a'b" }, got.Rows[0].ItemArray);
        // The int 2 comes back as 2.0 because the Qidx column is typed double.
        Assert.Equal(new object[] { 2.0, -1, "한글" }, got.Rows[1].ItemArray);

        // A table without a name still round-trips, and Save leaves the caller's TableName empty.
        var unnamed = new DataTable();
        unnamed.Columns.Add("x", typeof(int));
        unnamed.Rows.Add(9);
        mfs.Save(p, unnamed);
        Assert.Equal("", unnamed.TableName);
        mfs.Load(p, ref got);
        Assert.Equal(9, got.Rows[0]["x"]);
        Assert.Single(got.Rows);

        var keep = new DataTable("keep");
        DataTable target = keep;
        // Saving null leaves a zero-length file. Loading that file deletes it and leaves the ref
        // target as it was, and loading the now-missing path also leaves the target untouched.
        mfs.Save(p, null);
        Assert.Equal(0, new FileInfo(p).Length);
        mfs.Load(p, ref target);
        Assert.False(File.Exists(p));
        Assert.Same(keep, target);
        mfs.Load(p, ref target);
        Assert.Same(keep, target);

        // Malformed XML makes Load throw an XmlException, yet the file is still deleted and the
        // target is kept.
        File.WriteAllText(p, "<not xml");
        Assert.ThrowsAny<XmlException>(() => mfs.Load(p, ref target));
        Assert.False(File.Exists(p));
        Assert.Same(keep, target);
    }

    /// <summary>
    /// Returns a fresh two-chapter name index with per and repeat at zero on every call, so no two
    /// tests share rows.
    /// </summary>
    static DataTable NameIndex()
    {
        var t = new DataTable("ni");
        t.Columns.Add("NameIndex", typeof(string));
        t.Columns.Add("per", typeof(int));
        t.Columns.Add("repeat", typeof(int));
        t.Rows.Add("Chapter 01", 0, 0);
        t.Rows.Add("Chapter 02", 0, 0);
        return t;
    }

    [Fact]
    public void OdabCountsWrongAnswersAndSavesThemPerBookAndMember()
    {
        // csOdab keys its wrong-answer file by book number and mem_id under RootPath, so both are
        // set before the object is constructed.
        GameGlobals.RootPath = TempDir();
        GameGlobals.mem_id = "stu1";
        var q = new DataTable();
        q.Columns.Add("idx", typeof(double));
        DataRow r1 = q.Rows.Add(1), r2 = q.Rows.Add(2), r0 = q.Rows.Add(0), r9 = q.Rows.Add(9);
        DataTable original = NameIndex();
        // For a book and member with no saved file, the passed name index is kept by reference and
        // the wrong-answer table starts empty.
        var co = new csOdab(77, "book", original);
        Assert.Same(original, co.Dt_NameIndex);
        Assert.Equal(0, co.Dt_OdabAll.Rows.Count);

        // Registering a question stores its idx as Qidx with an odabcnt of 16.
        co.Reg_Odab(ref r1);
        Assert.Equal(16.0, co.Dt_OdabAll.Select("Qidx = 1")[0]["odabcnt"]);
        // Traced counts: two Reg_Odab calls on idx 1 give 16 + 16 = 32, and Reg then Del on idx 2
        // gives 16 - 1 = 15. Reg then Del on idx 0 leaves no row, and deleting the unknown idx 9
        // adds none, so two rows remain.
        co.Reg_Odab(ref r1);
        co.Reg_Odab(ref r2);
        co.Del_Odab(ref r2);
        co.Reg_Odab(ref r0);
        co.Del_Odab(ref r0);
        co.Del_Odab(ref r9);
        Assert.Equal(2, co.Dt_OdabAll.Rows.Count);
        Assert.Equal(32.0, co.Dt_OdabAll.Select("Qidx = 1")[0]["odabcnt"]);
        Assert.Equal(15.0, co.Dt_OdabAll.Select("Qidx = 2")[0]["odabcnt"]);
        // The where string writes each Qidx as "idx = n" joined by " or  ", in either row order.
        Assert.Contains(co.OdabGetWhereStr(), new[] { "idx = 1 or  idx = 2", "idx = 2 or  idx = 1" });

        var d = new DataTable();
        d.Columns.Add("Qidx", typeof(double));
        d.Columns.Add("odabcnt", typeof(double));
        d.Rows.Add(5, 3);
        d.Rows.Add(6, 0);
        d.Rows.Add(7, -2);
        // outdic keeps only rows whose odabcnt is above zero, mapping Qidx to that count, so 0 and
        // -2 are dropped.
        Assert.Equal(new Dictionary<double, double> { [5] = 3 }, co.outdic(d));

        // Reg_NameindexPer returns 0 for an unknown chapter and otherwise the row's new repeat
        // count; a name containing a quote still matches. For Chapter 02, per stays at 60 after
        // the later 40 while repeat reaches 2.
        co.Dt_NameIndex.Rows.Add("Kid's", 0, 0);
        Assert.Equal(1, co.Reg_NameindexPer("Kid's", 70));
        Assert.Equal(0, co.Reg_NameindexPer("Chapter 09", 70));
        Assert.Equal(1, co.Reg_NameindexPer("Chapter 02", 60));
        Assert.Equal(2, co.Reg_NameindexPer("Chapter 02", 40));
        DataRow ch2 = co.Dt_NameIndex.Select("NameIndex = 'Chapter 02'")[0];
        Assert.Equal(60, ch2["per"]);
        Assert.Equal(2, ch2["repeat"]);

        // SaveOdab_Local writes a file named book-member.odinf. A new instance for the same book
        // and member reloads the counts into Dt_OdabAll and dic_odab and copies per and repeat
        // onto the fresh name index.
        co.SaveOdab_Local(77);
        Assert.True(File.Exists(Path.Combine(GameGlobals.RootPath, "77-stu1.odinf")));
        var back = new csOdab(77, "book", NameIndex());
        Assert.Equal(2, back.Dt_OdabAll.Rows.Count);
        Assert.Equal(32.0, back.Dt_OdabAll.Select("Qidx = 1")[0]["odabcnt"]);
        Assert.Equal(new Dictionary<double, double> { [1] = 32, [2] = 15 }, back.dic_odab);
        DataRow ch2b = back.Dt_NameIndex.Select("NameIndex = 'Chapter 02'")[0];
        Assert.Equal(60, ch2b["per"]);
        Assert.Equal(2, ch2b["repeat"]);

        // A different member finds no saved file, so it starts empty and keeps the passed table.
        GameGlobals.mem_id = "stu2";
        var other = new csOdab(77, "book", original);
        Assert.Equal(0, other.Dt_OdabAll.Rows.Count);
        Assert.Same(original, other.Dt_NameIndex);
    }

    /// <summary>
    /// Builds a single question row with stepcnt 0, so each chunking test can check that makechunk
    /// rewrites only one of Que or Ans.
    /// </summary>
    static DataRow QRow(string que, string ans)
    {
        var t = new DataTable();
        t.Columns.Add("Que");
        t.Columns.Add("Ans");
        t.Columns.Add("stepcnt", typeof(int));
        return t.Rows.Add(que, ans, 0);
    }

    [Fact]
    public void SentenceChunksQueAtCutWordsAndPunctuation()
    {
        // qsentense.makechunk splits Que into pieces joined by |, sets stepcnt to the number of
        // pieces and leaves Ans alone. A blank or empty Que becomes a lone | with one step.
        var h = new GameObject("x").AddComponent<qsentense>();
        foreach (var (text, chunks, steps) in new[] {
            ("I like apples, and bananas.", "I like apples,|and bananas.", 2),
            ("It is a dog.", "It |is |a dog.", 3),
            ("Jump over the dog", "Jump over| the dog", 2),
            ("Good morning", "Good morning", 1),
            ("  ", "|", 1),
            ("", "|", 1) })
        {
            DataRow r = QRow(text, "ans");
            h.makechunk(ref r);
            Assert.Equal(chunks, r["Que"]);
            Assert.Equal(steps, r["stepcnt"]);
            Assert.Equal("ans", r["Ans"]);
        }
    }

    [Fact]
    public void DictationChunksAnsAndSplitsShortSentencesWordByWord()
    {
        // QDictation.makechunk works on Ans and treats line breaks as separators. Sentences of up
        // to six words here are split word by word, and the twelve-word sentences are cut into
        // phrases. The ten-word run of names stays whole as a single step.
        var h = new GameObject("x").AddComponent<QDictation>();
        foreach (var (text, chunks, steps) in new[] {
            ("I like apples, and bananas.", "I|like|apples,|and|bananas.", 5),
            ("Good\nmorning,\r\nTom", "Good|morning,|Tom", 3),
            ("Hello", "Hello", 1),
            ("Tom plays soccer every Sunday morning", "Tom|plays|soccer|every|Sunday|morning", 6),
            ("Tom Kim Lee Bob Sam Ann Joe Max Ben Dan", "Tom Kim Lee Bob Sam Ann Joe Max Ben Dan", 1),
            ("The boy ran to the park, and he played with his dog.", "The boy ran |to the park,|and he played |with |his dog.", 5),
            ("The cat jumped over the fence and ran over the hill quickly", "The cat jumped over| the fence |and ran over| the hill quickly", 4),
            ("", "|", 1) })
        {
            DataRow r = QRow("que", text);
            h.makechunk(ref r);
            Assert.Equal(chunks, r["Ans"]);
            Assert.Equal(steps, r["stepcnt"]);
            Assert.Equal("que", r["Que"]);
        }
    }

    [Fact]
    public void RandomQuestionNumbersOptionsAndTracksTheMarkedAnswer()
    {
        // The text is returned unchanged when it has option markers but no !! answer mark, or an
        // answer mark but no option markers.
        var q = new GameObject("q").AddComponent<Qcontroller>();
        Assert.Equal("Pick {a {b", q.RandomQuestion("Pick {a {b"));
        Assert.Equal("Pick !!a b", q.RandomQuestion("Pick !!a b", true));

        // Options begin at { or the full-width ｛, and the !! mark is stripped. With the second
        // argument true the original order is kept and each option goes on its own CRLF line with
        // a circled number. m_nowAns holds the 1-based position of the marked option, here 2.
        string text = "Which is a fruit? {apple ｛!!banana {cherry";
        Assert.Equal("Which is a fruit? \r\n①apple\r\n②banana\r\n③cherry", q.RandomQuestion(text, true));
        Assert.Equal("2", q.m_nowAns);
        Assert.Equal("Q \r\n①yes\r\n②no", q.RandomQuestion("Q {!!yes {no", true));
        Assert.Equal("1", q.m_nowAns);

        // Without the flag, options are shuffled through UnityEngine.Random. Reseeding reproduces
        // the same text, the circled numbers stay in order while the options move, m_nowAns still
        // points at banana, and 20 seeds give more than one order.
        var orders = new HashSet<string>();
        for (int seed = 0; seed < 20; seed++)
        {
            UnityEngine.Random.InitState(seed);
            string s = q.RandomQuestion(text);
            UnityEngine.Random.InitState(seed);
            Assert.Equal(s, q.RandomQuestion(text));
            string[] lines = s.Split("\r\n");
            Assert.Equal("Which is a fruit? ", lines[0]);
            int ans = int.Parse(q.m_nowAns);
            Assert.Equal("①②③"[ans - 1] + "banana", lines[ans]);
            Assert.Equal(new[] { "apple", "banana", "cherry" }, lines.Skip(1).Select(l => l.Substring(1)).OrderBy(x => x));
            Assert.Equal("①②③", string.Concat(lines.Skip(1).Select(l => l[0])));
            orders.Add(s);
        }
        Assert.True(orders.Count > 1);
    }

    [Fact]
    public void BookFileEncryptsDecryptsAndCompletesQuestionColumns()
    {
        // EncryptFile stores the text so the plain words cannot be read in the file, DecryptString
        // with the same key restores it including non-Latin text, and a second encrypt overwrites
        // the file.
        string dir = TempDir();
        var b = new csBookFilehandle();
        string p = Path.Combine(dir, "t.qxcc");
        b.EncryptFile("<a>hello 한글 'x'</a>", p, "CHANGEME");
        Assert.DoesNotContain("hello", File.ReadAllText(p));
        Assert.Equal("<a>hello 한글 'x'</a>", b.DecryptString(p, "CHANGEME"));
        b.EncryptFile("second", p, "CHANGEME");
        Assert.Equal("second", b.DecryptString(p, "CHANGEME"));

        // A missing file decrypts to an empty string; an empty file also decrypts to an empty
        // string and is deleted.
        Assert.Equal("", b.DecryptString(Path.Combine(dir, "none.qxcc"), "CHANGEME"));
        string empty = Path.Combine(dir, "e.qxcc");
        File.WriteAllBytes(empty, new byte[0]);
        Assert.Equal("", b.DecryptString(empty, "CHANGEME"));
        Assert.False(File.Exists(empty));

        // ReadXmlToDT adds every expected question column even when the XML holds only idx and
        // Que. step and stepcnt are int with default 0, so new rows start at zero.
        DataTable dt = b.ReadXmlToDT("<DocumentElement><Q><idx>1</idx><Que>cat</Que></Q></DocumentElement>");
        foreach (var c in new[] { "idx", "step", "stepcnt", "Qtype", "Que", "Ans", "img", "snd", "vdo", "QExplain", "SAns", "O", "X", "isVisible", "isChecked" })
            Assert.True(dt.Columns.Contains(c), c);
        Assert.Equal("cat", dt.Rows[0]["Que"]);
        Assert.Equal(typeof(int), dt.Columns["step"].DataType);
        Assert.Equal(0, dt.Columns["step"].DefaultValue);
        Assert.Equal(typeof(int), dt.Columns["stepcnt"].DataType);
        Assert.Equal(0, dt.Columns["stepcnt"].DefaultValue);
        Assert.Equal(0, dt.NewRow()["stepcnt"]);
    }

    [Fact]
    public void NameIndexOfABookGroupsChaptersWithCounts()
    {
        // GetNameIndexDT decrypts the book's .qxcc from RootPath, keeps all question rows in
        // GameGlobals.dtQAll with question columns completed, and returns one row per distinct
        // NameIndex, sorted by name, with its question count in Qcnt. Example: the six rows give
        // Chapter 01 one, Chapter 02 two and Kid's three.
        GameGlobals.RootPath = TempDir();
        var b = new csBookFilehandle();
        var q = new DataTable("Q");
        q.Columns.Add("idx");
        q.Columns.Add("NameIndex");
        q.Columns.Add("Que");
        int i = 0;
        foreach (string ch in new[] { "Chapter 02", "Kid's", "Chapter 01", "Chapter 02", "Kid's", "Kid's" })
            q.Rows.Add(++i, ch, "q" + i);
        var sw = new StringWriter();
        q.WriteXml(sw);
        b.EncryptFile(sw.ToString(), Path.Combine(GameGlobals.RootPath, "4321.qxcc"), "CHANGEME");

        GameGlobals.dtQAll = null;
        DataTable ni = b.GetNameIndexDT(4321);
        Assert.Equal(new[] { "Chapter 01", "Chapter 02", "Kid's" }, ni.Rows.Cast<DataRow>().Select(r => (string)r["NameIndex"]));
        Assert.Equal(new[] { 1.0, 2.0, 3.0 }, ni.Rows.Cast<DataRow>().Select(r => (double)r["Qcnt"]));
        foreach (var c in new[] { "per", "repeat", "method", "remainday" })
            Assert.True(ni.Columns.Contains(c), c);
        Assert.Equal(typeof(int), ni.Columns["per"].DataType);
        Assert.Equal(6, GameGlobals.dtQAll.Rows.Count);
        Assert.True(GameGlobals.dtQAll.Columns.Contains("stepcnt"));
        // Question rows keep their file order, so the second row is q2.
        Assert.Equal("q2", GameGlobals.dtQAll.Rows[1]["Que"]);

        // For a book with no file, the method returns null and also sets dtQAll back to null.
        Assert.Null(b.GetNameIndexDT(999));
        Assert.Null(GameGlobals.dtQAll);
    }
}
