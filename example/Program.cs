// The start: sets the data folder and the servers' address, loads the login scene, runs frames in
// real time and reads commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        string data = "data", server = "http://127.0.0.1:8080/";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--server") server = args[i + 1];
        }
        Scenes.Configure(data, server);
        SceneManager.LoadSceneAsync("login");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        while (true)
        {
            while (lines.TryTake(out string line))
                if (!Commands.Run(line)) return;
            Commands.Frame();
            Thread.Sleep(15);
        }
    }
}
