// Runs the game as the start does: the servers' replacement on a free port of this machine against
// the MariaDB that .ci/run started, a fresh data folder, the demo rows, and the example's scenes.
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture> { }

public sealed class ServerFixture : IDisposable
{
    public readonly StandInServer Server;

    public ServerFixture()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string media = Directory.CreateTempSubdirectory("media").FullName;
        Server = StandInServer.Start(port, media, Environment.GetEnvironmentVariable("GAME_SQL") ?? StandInServer.DefaultConnectionString);
    }

    public void Dispose() => Server.Dispose();
}

[Collection("game")]
public abstract class GameTest : IDisposable
{
    static readonly HttpClient http = new HttpClient();
    readonly StringWriter log = new StringWriter();
    readonly TextWriter console = Console.Out;
    protected readonly StandInServer Server;
    protected readonly string Data;
    static Dictionary<FieldInfo, object> Initial;

    /// <summary>GameGlobals' starting values, read when the tests load, before any test changes them.</summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void KeepInitial()
    {
        Initial = typeof(GameGlobals).GetFields(BindingFlags.Static | BindingFlags.Public).ToDictionary(f => f, f => f.GetValue(null));
        // A test sleeps on a pool thread while the frames run; the SDK stand-ins' tasks need free ones.
        ThreadPool.SetMinThreads(32, 32);
    }

    protected GameTest(ServerFixture fixture)
    {
        Server = fixture.Server;
        foreach (KeyValuePair<FieldInfo, object> f in Initial) f.Key.SetValue(null, f.Value);
        PlayerPrefs.DeleteAll();
        Data = Directory.CreateTempSubdirectory("game").FullName;
        Sql("qdb", File.ReadAllText(Path.Combine(Root, "example", "demo.sql")));
        Scenes.Configure(Data, Server.Url);
        Console.SetOut(TextWriter.Synchronized(log));
    }

    public void Dispose() => Console.SetOut(console);

    static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "example", "demo.sql"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    /// <summary>What Debug.Log has printed so far.</summary>
    protected string Log => log.ToString();

    protected static void Run(params string[] lines)
    {
        foreach (string line in lines) Commands.Run(line);
    }

    protected static void Wait(double seconds, float speed = 1f) => Commands.Wait(seconds, speed);

    protected static string Show() => Commands.Show();

    protected static T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);

    /// <summary>Runs SQL through the servers' replacement and gives the rows of its answer.</summary>
    protected DataTable Sql(string db, string sql)
    {
        var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["db"] = db, ["sql"] = sql });
        HttpResponseMessage r = http.PostAsync(Server.Url + "sql", form).Result;
        string body = r.Content.ReadAsStringAsync().Result;
        Assert.True(r.IsSuccessStatusCode, body);
        var json = Newtonsoft.Json.Linq.JObject.Parse(body);
        var dt = new DataTable();
        foreach (var col in json["columns"]) dt.Columns.Add(col["name"].ToString());
        foreach (Newtonsoft.Json.Linq.JArray row in json["rows"]) dt.Rows.Add(row.Select(v => (object)v.ToString()).ToArray());
        return dt;
    }

    /// <summary>Puts JSON into the realtime database stand-in's file before the scene reads it.</summary>
    protected void Realtime(string json)
    {
        Directory.CreateDirectory(Firebase.FirebaseApp.StandInFolder);
        File.WriteAllText(Path.Combine(Firebase.FirebaseApp.StandInFolder, "database.json"), json);
    }

    /// <summary>Opens the main screen as a returning user does: the first visit caches the members.</summary>
    protected void OpenMain()
    {
        Run("load main");
        Wait(1.5);
        Run("load main");
        Wait(1.5);
    }

    /// <summary>From the main screen, opens the demo book (built from bookdata the first time) and its chapter.</summary>
    protected void OpenChapter()
    {
        OpenMain();
        Run("call maincontroll ShowBooks 0", "click Demo Words");
        Wait(2);
        Run("click Demo Words");
        Wait(2);
        Run("click Chapter 01( 5 개)");
        Wait(4);
    }
}
