// Program.cs: command line of the stand-in server (SQL servers, media server, TTS API of the game).
// Usage: dotnet run --project stubs/server -- [--port N] [--media DIR] [--sql CONNSTRING]
namespace StandIn;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 8080;
        string media = "media";
        string sql = Environment.GetEnvironmentVariable("GAME_SQL");
        if (string.IsNullOrEmpty(sql)) sql = StandInServer.DefaultConnectionString;

        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--media": media = args[i + 1]; break;
                case "--sql": sql = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); Environment.Exit(2); break;
            }
        }
        if (args.Length % 2 != 0) { Console.Error.WriteLine("missing value for " + args[^1]); Environment.Exit(2); }

        var server = StandInServer.Start(port, media, sql);
        Console.WriteLine("Listening on " + server.Url + " (media: " + server.MediaDir + ")");
        Thread.Sleep(Timeout.Infinite);
    }
}
