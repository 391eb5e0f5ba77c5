using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's commands (the README's "Start"). Each runs in-process and returns what changed on
/// screen: the active texts that are new or changed since the last output, then what the engine
/// was told (sounds, URLs, scenes, quit), then the camera that shows the picture when it changed.
/// </summary>
public static class Commands
{
    // The texts on screen and the camera that showed them at the last output.
    static Dictionary<Text, string> shown = new Dictionary<Text, string>();
    static Camera view;

    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return "";
        string verb = words[0].ToLowerInvariant();
        try
        {
            string message = Run(verb, words.Length > 1 ? words[1].Trim() : "");
            // A scene loaded on the command's last frame is printed as its first frame shows it,
            // after its scripts' Start.
            if (Game.LoadedFrame == Time.frameCount)
                Engine.Frame();
            return message ?? Report(verb == "show");
        }
        catch (Exception e)
        {
            // A script failed during a frame: say so, and still tell what changed.
            return ($"error: {e.GetType().Name}: {e.Message}\n" + Report(false)).TrimEnd();
        }
    }

    /// <summary>Runs one command; returns a message when it cannot, else null.</summary>
    static string Run(string verb, string rest)
    {
        float number = 0;
        switch (verb)
        {
            case "click":
                Button button = Find<Button>(rest);
                if (button == null)
                    return $"no active button named {rest}";
                if (!button.interactable)
                    return $"button {rest} is not interactable";
                button.onClick.Invoke();
                break;
            case "set":
                return Set(rest);
            case "key":
            case "hold":
                string keyName = verb == "key" ? rest : SplitNumber(rest, out number);
                if (keyName == null || !TryKey(keyName, out KeyCode key))
                    return verb == "key" ? $"unknown key {rest}" : "usage: hold KEY SECONDS (KEY a KeyCode name)";
                Engine.SetKey(key, true);
                Engine.Run(verb == "key" ? 0 : number);
                Engine.SetKey(key, false);
                break;
            case "axis":
                string axis = SplitNumber(rest, out number);
                if (axis == null)
                    return "usage: axis NAME VALUE";
                Engine.SetAxis(axis, number);
                break;
            case "wait":
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || number < 0)
                    return "usage: wait SECONDS";
                Engine.Run(number);
                return null;
            case "show":
                return null;
            case "look":
                return Look(rest);
            case "quit":
                Application.Quit();
                return null;
            default:
                return $"unknown command {verb} (click, set, key, hold, axis, wait, show, look, quit)";
        }
        Engine.Frame();
        return null;
    }

    /// <summary>
    /// Sets the dropdown (option index or label), slider (number) or toggle (on/off) named by the
    /// longest start of rest that names one; the remainder is the value.
    /// </summary>
    static string Set(string rest)
    {
        for (int cut = rest.LastIndexOf(' '); cut > 0; cut = rest.LastIndexOf(' ', cut - 1))
        {
            string name = rest.Substring(0, cut).Trim(), value = rest.Substring(cut + 1).Trim();
            if (Find<Dropdown>(name) is Dropdown dropdown)
            {
                int index = int.TryParse(value, out int n) ? n
                    : dropdown.options.FindIndex(option => string.Equals(option.text, value, StringComparison.OrdinalIgnoreCase));
                if (index < 0 || index >= dropdown.options.Count)
                    return $"{name} has no option {value}";
                dropdown.value = index;
            }
            else if (Find<Slider>(name) is Slider slider)
            {
                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                    return $"{name} takes a number";
                slider.value = number;
            }
            else if (Find<Toggle>(name) is Toggle toggle)
            {
                if (value != "on" && value != "off")
                    return $"{name} takes on or off";
                toggle.isOn = value == "on";
            }
            else
                continue;
            Engine.Frame();
            return null;
        }
        return $"no active dropdown, slider or toggle named {SplitNumber(rest, out _) ?? rest}";
    }

    /// <summary>
    /// Each object of that name (any case, shown or hidden): its state, local pose and parent, then
    /// what it shows. Reads only: runs no frame.
    /// </summary>
    static string Look(string name)
    {
        var lines = new List<string>();
        AudioSource[] sources = UnityEngine.Object.FindObjectsOfType<AudioSource>(true);
        foreach (GameObject obj in Engine.SceneObjects())
        {
            if (!string.Equals(obj.name, name, StringComparison.OrdinalIgnoreCase))
                continue;
            Transform t = obj.transform;
            Vector3 turn = t.localEulerAngles;
            var line = new List<string>
            {
                $"{obj.name}: {(obj.activeInHierarchy ? "shown" : "hidden")}, at {t.localPosition}, turned "
                + $"({Angle(turn.x)}, {Angle(turn.y)}, {Angle(turn.z)})"
                + $", under {(t.parent == null ? "the scene" : t.parent.name)}"
            };
            if (obj.GetComponent<Image>() is Image image)
                line.Add($"sprite {image.sprite?.name ?? "none"}, alpha {Number(image.color.a)}");
            if (obj.GetComponent<RawImage>() is RawImage raw)
                line.Add($"texture {raw.texture?.name ?? "none"}, alpha {Number(raw.color.a)}");
            if (obj.GetComponent<MeshRenderer>() is MeshRenderer renderer)
                line.Add($"material {renderer.material?.name ?? "none"}, "
                    + $"texture {renderer.material?.GetTexture("_MainTex")?.name ?? "none"}");
            if (obj.GetComponent<Light>() is Light light)
                line.Add($"light ({Number(light.color.r)}, {Number(light.color.g)}, {Number(light.color.b)})");
            if (obj.GetComponent<Camera>() is Camera camera)
                line.Add("camera " + (camera.enabled && obj.activeInHierarchy ? "on" : "off"));
            foreach (AudioSource source in sources)
                if (source.gameObject == obj)
                    line.Add($"audio {source.clip?.name ?? "none"}, volume {Number(source.volume)}, "
                        + (source.isPlaying ? "playing" : Engine.IsPaused(source) ? "paused" : "stopped"));
            lines.Add(string.Join("; ", line));
        }
        return lines.Count > 0 ? string.Join("\n", lines) : $"nothing named {name}";
    }

    static string Number(float value) => value.ToString("F2", CultureInfo.InvariantCulture);

    /// <summary>An angle in [0, 360) to one decimal, without a minus zero or 360.0.</summary>
    static string Angle(float degrees) => (Math.Round(degrees, 1) % 360 + 0.0).ToString("F1", CultureInfo.InvariantCulture);

    /// <summary>The first enabled T on an active object of that name (any case).</summary>
    static T Find<T>(string name) where T : Behaviour
    {
        foreach (GameObject obj in Engine.SceneObjects())
            if (obj.activeInHierarchy && string.Equals(obj.name, name, StringComparison.OrdinalIgnoreCase)
                && obj.GetComponent<T>() is T found && found.enabled)
                return found;
        return null;
    }

    /// <summary>Splits "NAME NUMBER"; returns NAME, or null when the last word is not a number.</summary>
    static string SplitNumber(string rest, out float number)
    {
        int cut = rest.LastIndexOf(' ');
        number = 0;
        return cut > 0 && float.TryParse(rest.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out number)
            ? rest.Substring(0, cut).Trim() : null;
    }

    /// <summary>A KeyCode name in any case; a lone digit is the digit key above the letters.</summary>
    static bool TryKey(string name, out KeyCode key)
    {
        if (name.Length == 1 && char.IsDigit(name[0]))
            name = "Alpha" + name;
        return Enum.TryParse(name, true, out key) && !char.IsDigit(name[0]) && Enum.IsDefined(key);
    }

    /// <summary>
    /// The texts on screen (all, or the new and changed ones), then the engine's log, then the
    /// camera that shows the picture when it is another one than at the last output.
    /// </summary>
    static string Report(bool all)
    {
        var lines = new List<string>();
        var now = new Dictionary<Text, string>();
        foreach (GameObject obj in Engine.SceneObjects())
        {
            Text text = obj.activeInHierarchy ? obj.GetComponent<Text>() : null;
            if (text == null || !text.enabled || text.text.Length == 0)
                continue;
            now[text] = text.text;
            if (all || !shown.TryGetValue(text, out string before) || before != text.text)
                lines.Add(obj.name + ": " + text.text.Replace("\r\n", "\n").Replace("\n", " / "));
        }
        shown = now;
        lines.AddRange(Engine.Log);
        Engine.Log.Clear();
        Camera current = Camera.current;
        if (current is not null && !ReferenceEquals(current, view))
            lines.Add("view " + current.name);
        view = current;
        return string.Join("\n", lines);
    }
}
