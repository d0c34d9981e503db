// StandInServer.cs: stands in for the servers the game talks to, over HTTP (System.Net.HttpListener):
//   POST /sql          the school's SQL servers (MySQL and MS SQL), run on MariaDB through MySqlConnector
//   GET  /media/<path> the media file server (sounds and images of the books)
//   POST /tts          the text-to-speech web API (csnavertts.cs), made with espeak-ng and lame
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Web;
using MySqlConnector;

namespace StandIn;

public sealed class StandInServer : IDisposable
{
    public const string DefaultConnectionString = "Server=127.0.0.1;Port=3306;User ID=game;Password=game;";

    static readonly HashSet<string> Databases = new() { "qdb", "imtstore", "userstore", "engcamp", "imtmssql" };

    // T-SQL "SELECT TOP n rest[;]" becomes "SELECT rest LIMIT n[;]".
    static readonly Regex SelectTop = new(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?)\s*(;?)\s*$",
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    // The game does not save a downloaded page of exactly 1466 bytes that contains "404".
    static readonly byte[] NotFoundPage = MakeNotFoundPage();

    readonly HttpListener listener = new();
    readonly string connectionString;

    public string Url { get; }
    public string MediaDir { get; }

    StandInServer(int port, string mediaDir, string connectionString)
    {
        Url = "http://127.0.0.1:" + port + "/";
        MediaDir = Path.GetFullPath(mediaDir);
        this.connectionString = connectionString;
        listener.Prefixes.Add(Url);
        listener.Prefixes.Add("http://localhost:" + port + "/");
    }

    public static StandInServer Start(int port, string mediaDir, string connectionString)
    {
        var server = new StandInServer(port, mediaDir, connectionString);
        server.listener.Start();
        new Thread(server.AcceptLoop) { IsBackground = true, Name = "StandInServer accept" }.Start();
        return server;
    }

    public void Stop()
    {
        if (listener.IsListening) listener.Stop();
        listener.Close();
    }

    public void Dispose() => Stop();

    // One thread per request: the handlers block on MariaDB, espeak-ng and lame.
    void AcceptLoop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; } // stopped
            new Thread(() => Handle(ctx)) { IsBackground = true }.Start();
        }
    }

    void Handle(HttpListenerContext ctx)
    {
        var watch = Stopwatch.StartNew();
        var req = ctx.Request;
        string path = req.RawUrl ?? "/";
        int q = path.IndexOf('?');
        if (q >= 0) path = path.Substring(0, q);
        int status;
        try
        {
            if (path == "/sql")
                status = req.HttpMethod == "POST" ? Sql(ctx) : Text(ctx, 405, "use POST");
            else if (path == "/tts")
                status = req.HttpMethod == "POST" ? Tts(ctx) : Text(ctx, 405, "use POST");
            else if (path.StartsWith("/media/"))
                status = req.HttpMethod == "GET" ? Media(ctx, path.Substring("/media/".Length)) : Text(ctx, 405, "use GET");
            else
                status = Send(ctx, 404, "text/html", NotFoundPage);
        }
        catch (Exception e)
        {
            try { status = Text(ctx, 500, e.Message); } catch (Exception) { status = 500; }
        }
        Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {req.HttpMethod} {req.RawUrl} {status} {watch.ElapsedMilliseconds}ms");
    }

    // ---- SQL ----

    int Sql(HttpListenerContext ctx)
    {
        var form = ReadForm(ctx.Request);
        string db = form["db"];
        string sql = form["sql"];
        if (db == null || !Databases.Contains(db)) return Text(ctx, 400, "unknown db: " + db);
        if (string.IsNullOrWhiteSpace(sql)) return Text(ctx, 400, "empty sql");

        var m = SelectTop.Match(sql);
        // MS SQL also accepts TOP (n) in parentheses, TOP after DISTINCT and TOP inside
        // subqueries. MariaDB accepts no TOP at all. This stub rewrites only a statement that
        // begins with SELECT TOP and a bare number, so any other T-SQL reaches MariaDB as written.
        if (m.Success) sql = "SELECT " + m.Groups[2].Value + " LIMIT " + m.Groups[1].Value + m.Groups[3].Value;

        byte[] json;
        try
        {
            json = RunSql(db, sql);
        }
        catch (MySqlException e)
        {
            return Text(ctx, 500, e.Message);
        }
        return Send(ctx, 200, "application/json; charset=utf-8", json);
    }

    byte[] RunSql(string db, string sql)
    {
        var csb = new MySqlConnectionStringBuilder(connectionString) { Database = db };
        using var conn = new MySqlConnection(csb.ConnectionString);
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        using var reader = cmd.ExecuteReader();

        var buffer = new MemoryStream();
        using (var w = new Utf8JsonWriter(buffer, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
        {
            w.WriteStartObject();
            bool written = false;
            do
            {
                if (written || reader.FieldCount == 0)
                {
                    while (reader.Read()) { } // later result sets are run but not answered
                    continue;
                }
                written = true;
                w.WriteStartArray("columns");
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    w.WriteStartObject();
                    w.WriteString("name", reader.GetName(i));
                    w.WriteString("type", reader.GetFieldType(i).FullName);
                    w.WriteEndObject();
                }
                w.WriteEndArray();
                w.WriteStartArray("rows");
                while (reader.Read())
                {
                    w.WriteStartArray();
                    for (int i = 0; i < reader.FieldCount; i++) WriteValue(w, reader.GetValue(i));
                    w.WriteEndArray();
                }
                w.WriteEndArray();
            } while (reader.NextResult());
            if (!written)
            {
                w.WriteStartArray("columns");
                w.WriteEndArray();
                w.WriteStartArray("rows");
                w.WriteEndArray();
            }
            w.WriteEndObject();
        }
        return buffer.ToArray();
    }

    static void WriteValue(Utf8JsonWriter w, object v)
    {
        switch (v)
        {
            case null:
            case DBNull:
                w.WriteNullValue(); break;
            case DateTime d:
                w.WriteStringValue(d.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)); break;
            case bool b:
                w.WriteBooleanValue(b); break;
            case string s:
                w.WriteStringValue(s); break;
            case byte[] bytes:
                w.WriteBase64StringValue(bytes); break;
            case decimal m:
                w.WriteNumberValue(m); break;
            case double d:
                w.WriteNumberValue(d); break;
            case float f:
                w.WriteNumberValue(f); break;
            case sbyte or byte or short or ushort or int or uint or long:
                w.WriteNumberValue(Convert.ToInt64(v)); break;
            case ulong u:
                w.WriteNumberValue(u); break;
            default:
                w.WriteStringValue(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); break;
        }
    }

    // ---- media ----

    int Media(HttpListenerContext ctx, string rawPath)
    {
        // The game sends paths like "1818/a.mp3" and, for names stored with '\', "1818\a.mp3".
        string rel = Uri.UnescapeDataString(rawPath).Replace('\\', '/');
        string full = Path.GetFullPath(Path.Combine(MediaDir, rel));
        if (!full.StartsWith(MediaDir.TrimEnd('/') + "/", StringComparison.Ordinal))
            return Text(ctx, 403, "path leaves the media folder");
        if (!File.Exists(full))
            return Send(ctx, 404, "text/html", NotFoundPage);
        return Send(ctx, 200, ContentType(full), File.ReadAllBytes(full));
    }

    static string ContentType(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".mp3" => "audio/mpeg",
        ".wav" => "audio/wav",
        ".ogg" => "audio/ogg",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".mp4" => "video/mp4",
        _ => "application/octet-stream",
    };

    static byte[] MakeNotFoundPage()
    {
        string page = "<html><head><title>404 Not Found</title></head><body><h1>404 Not Found</h1></body></html>\n";
        string pad = "<!--" + new string(' ', 1466 - page.Length - 8) + "-->\n";
        byte[] bytes = Encoding.ASCII.GetBytes(page + pad);
        if (bytes.Length != 1466) throw new InvalidOperationException("404 page is " + bytes.Length + " bytes");
        return bytes;
    }

    // ---- text to speech ----

    int Tts(HttpListenerContext ctx)
    {
        var form = ReadForm(ctx.Request);
        string voice = form["speaker"] switch
        {
            "mijin" or "jinho" => "ko",
            "clara" or "matt" => "en",
            _ => null,
        };
        if (voice == null) return Text(ctx, 400, "unknown speaker: " + form["speaker"]);
        string text = form["text"];
        if (string.IsNullOrWhiteSpace(text)) return Text(ctx, 400, "empty text");
        // Like the real API, speed runs from -5 (fastest) to 5 (slowest); 0 is normal.
        int.TryParse(form["speed"], out int speed);
        speed = Math.Clamp(speed, -5, 5);

        string tmp = Path.Combine(Path.GetTempPath(), "standin-tts-" + Guid.NewGuid().ToString("N"));
        try
        {
            Run("espeak-ng", text, "-v", voice, "-s", (175 - 20 * speed).ToString(), "-b", "1", "-w", tmp + ".wav", "--stdin");
            Run("lame", null, "--quiet", tmp + ".wav", tmp + ".mp3");
            return Send(ctx, 200, "audio/mpeg", File.ReadAllBytes(tmp + ".mp3"));
        }
        finally
        {
            File.Delete(tmp + ".wav");
            File.Delete(tmp + ".mp3");
        }
    }

    static void Run(string program, string stdin, params string[] args)
    {
        var psi = new ProcessStartInfo(program)
        {
            RedirectStandardInput = true,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
        };
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi);
        var stderr = p.StandardError.ReadToEndAsync();
        var stdout = p.StandardOutput.ReadToEndAsync();
        if (stdin != null) p.StandardInput.Write(stdin);
        p.StandardInput.Close();
        p.WaitForExit();
        if (p.ExitCode != 0) throw new Exception(program + " failed (" + p.ExitCode + "): " + stderr.Result + stdout.Result);
    }

    // ---- helpers ----

    static System.Collections.Specialized.NameValueCollection ReadForm(HttpListenerRequest req)
    {
        using var reader = new StreamReader(req.InputStream, Encoding.UTF8);
        return HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
    }

    static int Text(HttpListenerContext ctx, int status, string message) =>
        Send(ctx, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(message ?? ""));

    static int Send(HttpListenerContext ctx, int status, string contentType, byte[] body)
    {
        var res = ctx.Response;
        res.StatusCode = status;
        res.ContentType = contentType;
        res.ContentLength64 = body.Length;
        res.OutputStream.Write(body, 0, body.Length);
        res.OutputStream.Close();
        return status;
    }
}
