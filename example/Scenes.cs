// The game's four scenes (login, main, mainqscene, samples), built from its own components and wired
// as the Unity scenes hold them. Unity loads scenes from its asset files; here code builds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ChartsAndGraphs3D;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    /// <summary>
    /// These defaults hold until Configure points both at the given server.
    /// </summary>
    public static string MediaUrl = "http://203.0.113.7/media/";
    public static string TtsUrl = "https://naveropenapi.apigw.ntruss.com/voice/v1/tts";

    /// <summary>The panels whose state `show` reports, and the objects whose position it reports.</summary>
    public static readonly List<GameObject> Panels = new List<GameObject>();
    /// <summary>
    /// Both lists are static, so every scene builder clears them first. Otherwise show would still
    /// report the previous scene's objects.
    /// </summary>
    public static readonly List<GameObject> Tracked = new List<GameObject>();

    /// <summary>Points the game at a data folder and at the servers' replacement, and registers the scenes.</summary>
    public static void Configure(string dataDir, string serverUrl)
    {
        // Made absolute once, so persistentDataPath and the firebase folder stay put if the
        // working directory changes later.
        dataDir = Path.GetFullPath(dataDir);
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        Firebase.FirebaseApp.StandInFolder = Path.Combine(dataDir, "firebase");
        // With the trailing slash ensured, each address is the server url plus sql, media/ or tts.
        if (!serverUrl.EndsWith("/")) serverUrl += "/";
        // Every server entry gets the same sql address. The keys are copied into a list first, so
        // the key collection isn't read while its entries change.
        foreach (clsall.enum_Serveriplist server in new List<clsall.enum_Serveriplist>(clsall.ServerUrl.Keys))
            clsall.ServerUrl[server] = serverUrl + "sql";
        MediaUrl = serverUrl + "media/";
        TtsUrl = serverUrl + "tts";
        // Each scene name is paired with the method below that builds it. These are the names a
        // load command gives.
        EngineHost.RegisterScene("login", Login);
        EngineHost.RegisterScene("main", MainScene);
        EngineHost.RegisterScene("mainqscene", Question);
        EngineHost.RegisterScene("samples", Samples);
    }

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // The object is parented without keeping its world position, so it sits at its parent's
        // origin.
        if (parent != null) go.transform.SetParent(parent, false);
        // The active flag is set after parenting, so whether the object counts as active already
        // takes its parent into account.
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

    /// <summary>
    /// Also listed in Panels so that show reports whether it is open.
    /// </summary>
    static GameObject Panel(string name, Transform parent, bool active)
    {
        GameObject go = Obj(name, parent, active);
        Panels.Add(go);
        return go;
    }

    /// <summary>A prefab asset: a Button on its root (its texts below it) and the item's script.</summary>
    static GameObject Prefab<T>(string name, Action<T, Button> wire = null) where T : MonoBehaviour
    {
        // The Button is added before the item so wire can hand the item its button. Fill runs
        // after wire and fills only empty fields, so whatever wire set is kept.
        GameObject go = EngineHost.AsPrefab(new GameObject(name));
        Button bt = go.AddComponent<Button>();
        T item = go.AddComponent<T>();
        wire?.Invoke(item, bt);
        Fill(item);
        return go;
    }

    /// <summary>
    /// Reaches private fields by name. A name the type doesn't declare makes GetField return null,
    /// and SetValue then throws.
    /// </summary>
    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

    /// <summary>Gives each still-empty serialized field a fresh object of its type, as a child of the component's object.</summary>
    static void Fill(Component c, int depth = 0)
    {
        // Walks the component's class and its base classes, stopping before MonoBehaviour. This
        // fills the private serialized fields of base scripts too, while DeclaredOnly keeps each
        // level to its own fields.
        for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Only fields Unity would serialize, meaning public or marked SerializeField, and
                // only those still null. Anything wired before Fill is therefore kept.
                if (f.IsStatic || (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                Type ft = f.FieldType;
                object fresh = null;
                if (ft == typeof(GameObject)) fresh = Obj(f.Name, c.transform);
                else if (typeof(Component).IsAssignableFrom(ft) && depth < 3)
                {
                    GameObject go = Obj(f.Name, c.transform);
                    // A Transform-typed field takes the new child's own transform, since a second
                    // one isn't added.
                    Component comp = typeof(Transform).IsAssignableFrom(ft) ? go.transform : go.AddComponent(ft);
                    Fill(comp, depth + 1);
                    fresh = comp;
                }
                else if (ft == typeof(Sprite)) fresh = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f), 100f);
                else if (ft == typeof(AudioClip)) fresh = new AudioClip { name = f.Name };
                else if (ft == typeof(Texture2D)) fresh = new Texture2D(64, 64);
                // Fields of other types, such as strings, numbers and lists, keep their values.
                if (fresh != null) f.SetValue(c, fresh);
            }
    }

    static void Login()
    {
        Panels.Clear();
        Tracked.Clear();
        var rb = Add<FirebaseRecordStore>("firebase");
        var login = Add<scrloginmain>("login");
        // References are wired by hand first; the Fill at the end supplies only what is left.
        login.rb = rb;
        login.updatepanel = Panel("updatepanel", login.transform, false);
        login.rungirl = Obj("rungirl");
        login.target = Obj("target");
        // target sits at world position (600, 120, 0). rungirl is tracked so that show reports its
        // position.
        login.target.transform.position = new Vector3(600, 120, 0);
        Tracked.Add(login.rungirl);
        Fill(login);
    }

    static void MainScene()
    {
        Panels.Clear();
        Tracked.Clear();
        var rb = Add<FirebaseRecordStore>("firebase");
        GameObject root = Obj("maincontroll");
        // The file handler, main controller, save and Firebase scripts share one root object,
        // which cb.Mainobj points back to.
        var cb = root.AddComponent<csBookFilehandle>();
        cb.mediaurl = MediaUrl;
        cb.Mainobj = root;
        cb.cnavertts = Add<csnavertts>("tts");
        cb.cnavertts.ttsurl = TtsUrl;
        var mc = root.AddComponent<maincontroll>();
        root.AddComponent<fbsavebookdata>().mainObj = root;
        root.AddComponent<csFirebase>();
        mc.rb = rb;
        mc.mainpanel = Panel("mainpanel", root.transform, true);
        mc.modalbox = Panel("modalbox", root.transform, false);
        mc.ani_loading = Panel("ani_loading", root.transform, false);
        mc.resultmagnify = Panel("resultmagnify", root.transform, false);
        Fill(mc.resultmagnify.AddComponent<chaperitemScr>());
        mc.lb_SubChapter = Obj("lb_SubChapter", mc.modalbox.transform).transform;
        // Each item prefab gets its root Button in the item's button field before Fill runs.
        mc.Itmx_vb = Prefab<VerticalButtonScr>("Itmx_vb", (s, bt) => s.vb_Bt = bt);
        mc.Itmx_Chapter = Prefab<chaperitemScr>("Itmx_Chapter", (s, bt) => s.Bt = bt);
        mc.Itmx_room = Prefab<csroomitem>("Itmx_room");
        Fill(mc);
    }

    static void Question()
    {
        Panels.Clear();
        Tracked.Clear();
        GameObject canvas = Obj("Canvas");
        var cb = canvas.AddComponent<csBookFilehandle>();
        cb.mediaurl = MediaUrl;
        cb.Mainobj = canvas;
        var qc = Add<Qcontroller>("Qcontroller", canvas.transform);
        qc.gameObject.AddComponent<AudioSource>();
        qc.NaverTts = Add<csnavertts>("tts", canvas.transform);
        qc.NaverTts.ttsurl = TtsUrl;
        qc.MainCanvas = Panel("MainCanvas", canvas.transform, true);
        qc.StatusPanel = Panel("StatusPanel", canvas.transform, false);
        qc.StatusPanel.AddComponent<Animator>();
        Fill(qc.StatusPanel.AddComponent<crReportWindows>());
        qc.Resultview = Panel("Resultview", canvas.transform, false);
        qc.Resultviewlist = Obj("Resultviewlist", qc.Resultview.transform);
        // Five rows, result1 to result5. Fill runs first so that tbtitle holds an object before
        // its text is set to 1 through 5.
        for (int i = 1; i <= 5; i++)
        {
            var item = Add<csresultitem>("result" + i, qc.Resultviewlist.transform);
            Fill(item);
            item.tbtitle.text = i.ToString();
        }

        GameObject cam = Obj("Main Camera");
        qc.maincamera = cam.AddComponent<Camera>();
        qc.shakecamera1 = cam.AddComponent<ShakeCamera>();
        // The private fields amout and duration are set by name, to 8 and 0.5.
        SetField(qc.shakecamera1, "amout", 8f);
        SetField(qc.shakecamera1, "duration", 0.5f);
        Tracked.Add(cam);

        qc.holder = Obj("holder", qc.MainCanvas.transform);
        qc.cakr = Add<csAndroidKeyReciever>("keyreciever", canvas.transform);
        qc.cakr.holder = qc.holder;
        qc.cakr.nqcon = qc;
        // The key receiver and the controller share one keypad prefab. Its score text starts at
        // "0" on the prefab itself.
        qc.cakr.myPrefab = qc.myPrefab = Prefab<csAndroidKeyInput>("keypad");
        qc.myPrefab.GetComponent<csAndroidKeyInput>().tb_score.text = "0";
        qc.cakr.tbdebugbox = Add<InputField>("tbdebugbox", canvas.transform);

        // Each question handler gets the controller back through its own field.
        qc.WordHandler = Add<qword>("WordHandler", canvas.transform);
        qc.WordHandler.nqc = qc;
        qc.SentenceHandler = Add<qsentense>("SentenceHandler", canvas.transform);
        qc.SentenceHandler.QuestionController = qc;
        qc.ObjectHandler = Add<QObjective>("ObjectHandler", canvas.transform);
        qc.ObjectHandler.QuestionController = qc;
        qc.SubjectHandler = Add<QSubjective>("SubjectHandler", canvas.transform);
        qc.SubjectHandler.QuestionController = qc;
        qc.DictionaryHandler = Add<QDictation>("DictionaryHandler", canvas.transform);
        qc.DictionaryHandler.QuestionController = qc;

        var cards = new List<scrcard>();
        foreach (string name in new[] { "card1", "card2", "card3", "card4", "card5", "nextcard" })
        {
            var card = Add<scrcard>(name, qc.MainCanvas.transform);
            Fill(card);
            cards.Add(card);
        }
        qc.m_card1 = cards[0]; qc.m_card2 = cards[1]; qc.m_card3 = cards[2]; qc.m_card4 = cards[3]; qc.m_card5 = cards[4]; qc.m_nextcard = cards[5];
        // Only the first five cards go into qc.cards; nextcard is kept apart in m_nextcard.
        for (int i = 0; i < 5; i++) qc.cards.Add(cards[i].gameObject);
        Tracked.Add(qc.m_nextcard.gameObject);

        qc.AnswerTimer = Add<CircularTimer>("AnswerTimer", qc.MainCanvas.transform);
        qc.AnswerTimer.gameObject.AddComponent<EditMode>();
        Fill(qc.AnswerTimer);
        qc.vdopanel = Panel("vdopanel", qc.MainCanvas.transform, false);
        qc.vdomain = Obj("vdomain", qc.vdopanel.transform);
        qc.vdomain.AddComponent<VideoPlayer>();
        qc.imgmain = Panel("imgmain", qc.MainCanvas.transform, false);
        qc.loadingobj = Panel("loadingobj", canvas.transform, false);
        qc.btExit = Add<Button>("btExit", canvas.transform);
        qc.btExit.onClick.AddListener(() => qc.loadSence("main"));
        // Fill(qc) follows all the explicit wiring. ChoiceLayer3 is read only after it because
        // nothing above sets it, so Fill is what creates it.
        Fill(qc);
        qc.ChoiceLayer3.transform.position = new Vector3(300, -200, 0);
        Tracked.Add(qc.m_card1.gameObject);
    }

    static void Samples()
    {
        Panels.Clear();
        Tracked.Clear();
        var gm = Add<GameManager>("GameManager");
        gm.text = Add<Text>("text", gm.transform);
        gm.circularTimers = new CircularTimer[2];
        for (int i = 0; i < 2; i++)
        {
            var timer = Add<CircularTimer>("CircularTimer" + (i + 1), gm.transform);
            timer.gameObject.AddComponent<EditMode>();
            // The two timers last 3 and 5 seconds (3 + 2 × i), and each reports its finish to
            // gm.DidFinishedTimer.
            timer.duration = 3 + 2 * i;
            timer.didFinishedTimerTime.AddListener(gm.DidFinishedTimer);
            Fill(timer);
            gm.circularTimers[i] = timer;
        }
        var sample = Add<ValueDisplaySample>("ValueDisplaySample");
        for (int i = 0; i < 10; i++) sample.ValueDisplays.Add(Add<ValueDisplay>("ValueDisplay" + i, sample.transform));
        Fill(Add<DisplayFPS>("DisplayFPS"));
        // scout is a root panel whose Animator starts in state "scout", with a scoutactive
        // behaviour added under that state.
        GameObject scout = Panel("scout", null, true);
        var animator = scout.AddComponent<Animator>();
        animator.state = "scout";
        animator.AddBehaviour("scout", new scoutactive());
    }
}
