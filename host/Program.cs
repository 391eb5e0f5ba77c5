using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The start: plays the simulator in a console. An optional argument names the scene to start in
/// (name or build index); then one command a line from standard input, and what changed after each.
/// </summary>
internal static class Program
{
    static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        string data = Environment.GetEnvironmentVariable("SIMULATOR_DATA");
        if (string.IsNullOrEmpty(data))
            data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DroneSimulator");
        int scene = 0;
        if (args.Length > 0)
        {
            scene = int.TryParse(args[0], out int index) ? index
                : Array.FindIndex(Game.SceneNames, name => name.Equals(args[0], StringComparison.OrdinalIgnoreCase));
            if (scene < 0 || scene >= Game.SceneNames.Length)
            {
                Console.Error.WriteLine($"unknown scene {args[0]}; scenes: {string.Join(", ", Game.SceneNames)}");
                return 2;
            }
        }
        Directory.CreateDirectory(data);
        Game.Start(data, scene);
        // The first frame runs the scripts' Start, as before Unity shows its first picture.
        Engine.Frame();
        Print(Commands.Execute("show"));
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Piped commands are echoed so that the output reads as a transcript.
            if (Console.IsInputRedirected)
                Console.WriteLine("> " + line);
            Print(Commands.Execute(line));
        }
        // End of input quits as the player does, which saves PlayerPrefs.
        if (!Engine.QuitRequested)
            Application.Quit();
        return 0;
    }

    static void Print(string output)
    {
        if (output.Length > 0)
            Console.WriteLine(output);
    }
}
