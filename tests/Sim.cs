using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine is one world per process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program in-process, as host/ does, in a data folder of its own, and drives it with
/// the host's commands.
/// </summary>
public sealed class Sim : IDisposable
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "sim-test-" + Guid.NewGuid().ToString("N"));

    /// <summary>Stored settings (int, float or string values) are written before the start.</summary>
    public Sim(string scene = "Menu", params (string key, object value)[] prefs)
    {
        Directory.CreateDirectory(DataPath);
        Engine.Reset(DataPath);
        foreach (var (key, value) in prefs)
        {
            if (value is int i) PlayerPrefs.SetInt(key, i);
            else if (value is float f) PlayerPrefs.SetFloat(key, f);
            else PlayerPrefs.SetString(key, (string)value);
        }
        PlayerPrefs.Save();
        Restart(scene);
    }

    /// <summary>A new start in the same data folder, as the next run of the program.</summary>
    public void Restart(string scene = "Menu")
    {
        Game.Start(DataPath, Array.IndexOf(Game.SceneNames, scene));
        Engine.Frame();
        Commands.Execute("show");
    }

    /// <summary>Runs the commands; returns what the host printed for them.</summary>
    public string Do(params string[] commands) =>
        string.Join("\n", commands.Select(Commands.Execute).Where(output => output.Length > 0));

    /// <summary>Arms the drone with the stick gesture (throttle down, yaw right for 3 s), then centres the sticks.</summary>
    public string Arm() => Do("axis Throttle -1", "axis Yaw 1", "wait 3.5", "axis Yaw 0", "axis Throttle 0");

    public static GameObject Obj(string name) =>
        Engine.SceneObjects().FirstOrDefault(o => o.name == name) ?? throw new InvalidOperationException("no object " + name);

    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>(true);

    public static string Text(string name) => Obj(name).GetComponent<UnityEngine.UI.Text>().text;

    public void Dispose() => Directory.Delete(DataPath, true);
}
