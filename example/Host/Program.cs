// The host example: it does the engine's part for Program on the engine stand-in
// (stubs/UnityEngine). It builds the scenes and prefabs the scripts expect, runs the player loop
// in real time, passes typed input from standard input to the scene and draws the screen as text.
//   dotnet run --project example/Host -- [--data DIR] [--replays URL] [--scene NAME]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenes
    {
        // Every scene ConnectionManager loads for a venue; Sandbox takes the others.
        public const string Venues = "Randwick Canterbury Warwick Newcastle Gosford Rosehill Hawkesbury Wyong Kembla Goulburn Scone Ballina Coffs Grafton Macquarie Taree Muswell Tamworth Albury Wagga Nowra Sandbox";

        public static void Register(string serverUrl)
        {
            Player.RegisterScene("Welcome2", () => Menu.Build(serverUrl));
            foreach (var venue in Venues.Split(' '))
                Player.RegisterScene(venue, RaceScene.Build);
            Player.RegisterScene("Wheel", RaceScene.Wheel);
            RaceScene.Prefabs();
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            string data = "data", url = "http://127.0.0.1:8181/", scene = "Welcome2";
            for (int i = 0; i < args.Length; i += 2)
            {
                if (i + 1 == args.Length) args[i] = "";
                if (args[i] == "--data") data = args[i + 1];
                else if (args[i] == "--replays") url = args[i + 1];
                else if (args[i] == "--scene") scene = args[i + 1];
                else { Console.Error.WriteLine("usage: Host [--data DIR] [--replays URL] [--scene NAME]"); return; }
            }
            Application.persistentDataPath = Path.GetFullPath(data);
            Scenes.Register(url);
            SceneManager.LoadScene(scene);

            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // Frames run while no command waits; a command runs between two frames.
            while (true)
            {
                if (lines.TryTake(out var line))
                {
                    var output = Commands.Run(line);
                    if (output != null)
                        Console.WriteLine(output);
                }
                else if (lines.IsCompleted)
                    Commands.Run("quit");
                else
                    Commands.Frame();
            }
        }
    }
}
