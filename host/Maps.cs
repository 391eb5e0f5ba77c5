using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The four map scenes, built from plain objects with what their scripts use: the loader, the
/// mission managers (inactive until handed the drone), the objects found by name, pads, cables
/// with markers and ice, insulators, walls and stars.
/// </summary>
/// <remarks>
/// A drone stands with its root <see cref="Drones.StandHeight"/> above what it stands on, nose
/// toward world -x (Forest: -z); ↑ on a cable walks it along its nose.
/// Railway: pad at (-77.397, -0.98 top, 9.466) (drone y -0.78), ceiling 25; two contact wires
/// along x at top y 11 (11.78 above the pad) from x -79.5 to -350, at z 9.466 and 13.966; the
/// marked section is 100 markers over x -82 … -101.8 of the first.
/// Forest: pad at (-4.018, 0.02 top, -7.132) (drone y 0.22), ceiling 30; the power line along z,
/// towers at the ice-zone bounds, six phases at top y 15, x -10 … -20; the markers or ice of the
/// spawn's span cover z -3 … -13.9.
/// Gym and Hangar: floor y 0, pad at x 9 / 12, ceiling 7 / 10, stars about 3 m up.
/// </remarks>
internal static class Maps
{
    const float RailGround = -1f, RailCable = 11f, ForestCable = 15f;
    static readonly Vector3 RailPad = new Vector3(-77.397f, RailGround, 9.466f);
    static readonly Vector3 ForestPad = new Vector3(-4.018f, 0, -7.132f);
    static readonly float[] RailWires = { 9.466f, 13.966f };
    static readonly float[] Towers = { 20, -100, -200, -300, -400, -520 };

    internal static void BuildRailway()
    {
        var stage = new Stage(RailPad, 25, true);
        Material grass = Mat("Grass"), ballast = Mat("Ballast"), bark = Mat("Tree bark"), branch = Mat("Tree branch");
        Solid("Ground", new Vector3(-180, RailGround - 0.5f, 10), new Vector3(500, 1, 200), grass);
        Solid("Track bed", new Vector3(-180, RailGround - 0.05f, 11.7f), new Vector3(500, 0.1f, 8), ballast);
        foreach (float x in new float[] { -60, -110, -170, -230, -290 })
            foreach (float z in new float[] { -6, 28 })
                Tree(new Vector3(x, RailGround, z), bark, branch);

        // Contact wires from just past the pad toward -x; masts between the two wires every 60 m.
        foreach (float z in RailWires)
        {
            Cable("Contact wire", null, new Vector3(-79.5f, RailCable, z), new Vector3(-350, RailCable, z));
            Insulator(new Vector3(-79.35f, RailCable, z));
            Insulator(new Vector3(-350.15f, RailCable, z));
        }
        for (float x = -80; x >= -350; x -= 60)
            Solid("Mast", new Vector3(x, RailGround + 6.5f, 11.716f), new Vector3(0.3f, 13, 0.3f));

        // The marked section: 100 markers over 20 m of the first wire from x -82 toward -x;
        // MissionInspection moves it 60 m further four times (down to x -342).
        var marker = Wire.Make("Cable marker", null, new Vector3(-82, RailCable - 0.02f, RailWires[0]));
        Row(marker.transform, "Cable marker", "CableMarker", 100, new Vector3(-0.2f, 0, 0), new Vector3(0.1f, 0.08f, 0.08f));
        marker.SetActive(false);

        var land = stage.Mission<MissionLand>();
        var oneScan = stage.Mission<MissionOneScan>().Set("cableMarker", marker);
        var inspection = stage.Mission<MissionInspection>().Set("cableMarker", marker);
        var managers = new[] { land.gameObject, oneScan.gameObject, inspection.gameObject };
        stage.Loader<LoadLocationRailway>(managers)
            .Set("grassMaterial", grass).Set("ballastMaterial", ballast)
            .Set("treeBarkMaterial", bark).Set("treeBranch", branch)
            .Set("summer", Textures("summer", grass, ballast, bark, branch))
            .Set("winter", Textures("winter", grass, ballast, bark, branch))
            .Set("autumn", Textures("autumn", grass, ballast, bark, branch))
            .Set("missionManager1", managers[0]).Set("missionManager2", managers[1])
            .Set("missionManager3", managers[2]);
    }

    internal static void BuildForest()
    {
        // The drone stands facing -z, along the line, so that ↑ and ↓ walk a phase without turning.
        var stage = new Stage(ForestPad, 30, true, -90);
        Material grass = Mat("Grass"), bark = Mat("Tree bark"), branch = Mat("Tree branch");
        Material cable = Mat("Cable"), ice = Mat("Iced cable");
        Solid("Ground", new Vector3(0, -0.5f, -250), new Vector3(200, 1, 560), grass);
        for (float z = 10; z > -500; z -= 45)
            foreach (float x in new float[] { -40, 15 })
                Tree(new Vector3(x, 0, z), bark, branch);

        // Five spans of six phases between six towers, one span per ice zone of LoadLocationVL.
        // The selected span (the spawn's zone, 0) carries 92 markers per phase, or in winter 92 ice
        // pieces under its ice object (the ice would otherwise count together with the markers).
        bool winter = PlayerPrefs.GetInt("SeasonIndex", 0) == 1;
        var iceManager = Wire.Make("Ice manager");
        iceManager.SetActive(false);
        var cables = new GameObject[5];
        var ices = new GameObject[5];
        foreach (float z in Towers)
        {
            Solid("Tower leg", new Vector3(-7, 8.5f, z), new Vector3(0.6f, 17, 0.6f));
            Solid("Tower leg", new Vector3(-23, 8.5f, z), new Vector3(0.6f, 17, 0.6f));
            Solid("Tower crossarm", new Vector3(-15, 17.2f, z), new Vector3(16.6f, 0.4f, 0.6f));
        }
        for (int span = 0; span < 5; span++)
        {
            cables[span] = Wire.Make($"Span {span + 1}");
            cables[span].AddComponent<MeshRenderer>().material = cable;
            ices[span] = Wire.Make($"Span {span + 1} ice", iceManager.transform);
            for (int phase = 0; phase < 6; phase++)
            {
                float x = -10 - 2 * phase, from = Towers[span] - 0.15f, to = Towers[span + 1] + 0.15f;
                Cable($"Phase {phase + 1}", cables[span].transform,
                    new Vector3(x, ForestCable, from), new Vector3(x, ForestCable, to));
                Insulator(new Vector3(x, ForestCable, Towers[span]));
                if (span == 4)
                    Insulator(new Vector3(x, ForestCable, Towers[5]));
                if (span != 0)
                    continue;
                // 11 m beside the pad (z -3 … -13.9), short enough to walk without a perfect heading.
                var start = new Vector3(x, ForestCable - 0.02f, -3);
                var step = new Vector3(0, 0, -0.12f);
                if (winter)
                    Row(Wire.Make($"Phase {phase + 1} ice", ices[span].transform, start).transform,
                        "Ice", "CableIce", 92, step, new Vector3(0.12f, 0.12f, 0.1f));
                else
                    Row(Wire.Make($"Phase {phase + 1} markers", null, start).transform,
                        "Cable marker", "CableMarker", 92, step, new Vector3(0.08f, 0.08f, 0.08f));
            }
        }

        var managers = new[] { stage.Mission<MissionVLdeicing>().gameObject, stage.Mission<MissionVLinspecting>().gameObject };
        stage.Loader<LoadLocationVL>(managers)
            .Set("seasonMaterials", new[] { grass, bark, branch })
            .Set("summer", Textures("summer", grass, bark, branch))
            .Set("winter", Textures("winter", grass, bark, branch))
            .Set("autumn", Textures("autumn", grass, bark, branch))
            .Set("iceManager", iceManager).Set("cable", cable).Set("ice", ice)
            .Set("cables", cables).Set("ices", ices);
    }

    internal static void BuildGym() => Indoor(new Vector3(15, 7, 9), new Vector3(9, 0, 0),
        new Vector3(2, 2.5f, 0), new Vector3(-6, 3, 4), new Vector3(-6, 2.5f, -4));

    internal static void BuildHangar() => Indoor(new Vector3(20, 10, 15), new Vector3(12, 0, 0),
        new Vector3(4, 3, 0), new Vector3(-6, 3.5f, 6), new Vector3(-6, 2.5f, -6));

    /// <summary>
    /// A hall: size.x and size.z are half the floor, size.y the "Ceiling" height (the roof is 1.5
    /// above it, beyond what the thrust cut-off lets a drone reach). The start guide and its stars
    /// are in both halls, so a stored mission id never finds the loader without its manager.
    /// </summary>
    static void Indoor(Vector3 size, Vector3 pad, params Vector3[] stars)
    {
        var stage = new Stage(pad, size.y, false);
        float roof = size.y + 1.5f;
        Solid("Floor", new Vector3(0, -0.5f, 0), new Vector3(2 * size.x + 2, 1, 2 * size.z + 2));
        Solid("Roof", new Vector3(0, roof + 0.5f, 0), new Vector3(2 * size.x + 2, 1, 2 * size.z + 2));
        foreach (int side in new[] { -1, 1 })
        {
            Solid("Wall", new Vector3(side * (size.x + 0.5f), roof / 2, 0), new Vector3(1, roof, 2 * size.z + 2));
            Solid("Wall", new Vector3(0, roof / 2, side * (size.z + 0.5f)), new Vector3(2 * size.x + 2, roof, 1));
        }

        // Pointers of the guide's steps and its "next" hint, hidden until their step.
        var guide = stage.Mission<MissionStartGuide>();
        foreach (string field in new[] { "pointer1", "pointer2", "pointerstick", "pointerarrow", "pointerupcircle", "pointermiddlecircle" })
        {
            var pointer = stage.Ui("Pointer " + field.Substring(7), Vector3.zero);
            pointer.AddComponent<Image>();
            pointer.SetActive(false);
            guide.Set(field, pointer);
        }
        guide.Set("nextText", stage.Label("Next hint", stage.UiRoot, new Vector3(0, -120, 0), false,
            "Нажмите Enter, чтобы продолжить", "Press Enter to continue").gameObject);
        // The stars belong to the guide: hidden with it in free flight, where a Pauk (whose collision
        // detector does not skip checkpoints) would crash on them.
        for (int i = 0; i < stars.Length; i++)
        {
            var star = Wire.Make($"Star {i + 1}", guide.transform, stars[i]);
            star.tag = "Checkpoint";
            var box = star.AddComponent<BoxCollider>();
            box.size = new Vector3(1.5f, 1.5f, 1.5f);
            box.isTrigger = true;
            star.AddComponent<CheckpointTriggerController>().Set("mission", guide);
        }
        stage.Loader<LoadLocationHangar>(null).Set("missionManager", guide.gameObject);
    }

    /// <summary>
    /// What every map has: "Ceiling", the canvas with the objects found by name, the FPS counter,
    /// mission text and results, sun, operator and free cameras, the pad and the spawn point.
    /// </summary>
    sealed class Stage
    {
        internal readonly Transform UiRoot;
        readonly GameObject notification, fps, missionText, results, sun, rain, snow;
        readonly Transform spawn;
        readonly Text time, exp, grade;

        /// <param name="heading">Turn of the spawn point about world y: the drone's nose (world -x
        /// when 0) and the pose R resets to follow it.</param>
        internal Stage(Vector3 pad, float ceiling, bool outdoor, float heading = 0)
        {
            Wire.Make("Ceiling", null, new Vector3(pad.x, ceiling, pad.z));
            var canvasObject = Wire.Make("Canvas");
            canvasObject.AddComponent<Canvas>();
            UiRoot = canvasObject.transform;

            notification = Label("Notification", UiRoot, new Vector3(0, 150, 0), true).gameObject;
            notification.AddComponent<NotificationControl>();
            var black = Ui("Black Panel", Vector3.zero);
            black.AddComponent<Image>().color = new Color(0, 0, 0, 0);
            Label("Fail text", UiRoot, Vector3.zero, true, "Дрон разбит", "The drone crashed");
            fps = Label("FPS counter", UiRoot, new Vector3(-450, 280, 0), false).gameObject;
            fps.GetComponent<Text>().text = "FPS";
            missionText = Label("Mission text", UiRoot, new Vector3(0, 250, 0), false).gameObject;

            results = Ui("Mission results", Vector3.zero);
            Label("Results title", results.transform, new Vector3(0, 80, 0), true, "Миссия выполнена", "Mission complete");
            time = Label("Mission time", results.transform, new Vector3(0, 20, 0), true);
            exp = Label("Mission experience", results.transform, new Vector3(0, -10, 0), true);
            grade = Label("Mission grade", results.transform, new Vector3(0, -40, 0), true);
            results.SetActive(false);

            if (outdoor)
            {
                sun = Wire.Make("Sun", null, new Vector3(0, 100, 0));
                sun.transform.rotation = Quaternion.Euler(50, -30, 0);
                sun.AddComponent<Light>();
                rain = Wire.Make("Rain", null, pad + new Vector3(0, 30, 0));
                snow = Wire.Make("Snow", null, pad + new Vector3(0, 30, 0));
                rain.SetActive(false);
                snow.SetActive(false);
            }

            Solid("Landing pad", pad + new Vector3(0, 0.01f, 0), new Vector3(2, 0.02f, 2));
            spawn = Wire.Make("Drone spawn point", null, pad + new Vector3(0, 0.02f + Drones.StandHeight, 0)).transform;
            spawn.rotation = Quaternion.Euler(0, heading, 0);
            var operatorCamera = Look("Operator camera", pad + new Vector3(4, 1.7f, 4), pad);
            operatorCamera.AddComponent<Camera>();
            operatorCamera.AddComponent<PlayerController>();
            // Its turn is kept in rotX (yaw) and rotY (minus pitch), which it applies once active.
            var free = Look("Free camera", pad + new Vector3(8, 5, 0), pad);
            free.AddComponent<Camera>().enabled = false;
            Vector3 turn = free.transform.eulerAngles;
            free.AddComponent<FreeCameraController>().Set("speed", 30f).Set("sens", 2f)
                .Set("rotX", turn.y).Set("rotY", -turn.x);
        }

        internal GameObject Ui(string name, Vector3 position) => Wire.Make(name, UiRoot, position);

        /// <summary>A text on the canvas; with two texts it is translated (Russian, English).</summary>
        internal Text Label(string name, Transform parent, Vector3 position, bool active, params string[] texts)
        {
            var label = Wire.Make(name, parent, position);
            var text = label.AddComponent<Text>();
            text.text = "";
            if (texts.Length > 0)
                label.AddComponent<TextTranslator>().Set("text", texts);
            label.SetActive(active);
            return text;
        }

        /// <summary>An inactive mission manager with the texts, results and notice wired.</summary>
        internal T Mission<T>() where T : MonoBehaviour
        {
            var manager = Wire.Make(typeof(T).Name);
            manager.SetActive(false);
            var mission = manager.AddComponent<T>();
            var fields = new (string, object)[]
            {
                ("missionText", missionText.GetComponent<Text>()), ("timeText", time), ("expText", exp),
                ("gradeText", grade), ("endMissionMenu", results), ("notification", notification),
            };
            foreach (var (field, value) in fields)
            {
                try { mission.Set(field, value); }
                catch (MissingFieldException) { }   // not every manager shows every result
            }
            return mission;
        }

        /// <summary>The scene's loader, wired with what all three loaders share.</summary>
        internal T Loader<T>(GameObject[] managers) where T : MonoBehaviour
        {
            var loader = Wire.Make("Location loader").AddComponent<T>()
                .Set("fpsCounter", fps).Set("missionText", missionText)
                .Set("drones", Game.DronePrefabs).Set("droneSpawnPoint", spawn);
            if (managers != null)   // the outdoor loaders
                loader.Set("missionManagers", managers).Set("sun", sun).Set("rain", rain).Set("snow", snow);
            return loader;
        }
    }

    static Material Mat(string name) => new Material(Shader.Find("Standard")) { name = name };

    /// <summary>One placeholder texture per material for a season, in the materials' order.</summary>
    static Texture[] Textures(string season, params Material[] materials) =>
        Array.ConvertAll(materials, m => (Texture)new Texture2D(2, 2) { name = m.name + " " + season });

    /// <summary>A solid box (world position and size), with a renderer when it has a material.</summary>
    static GameObject Solid(string name, Vector3 position, Vector3 size, Material material = null, Transform parent = null)
    {
        var part = Wire.Make(name, parent, position);
        if (parent != null)
            part.transform.position = position;
        part.AddComponent<BoxCollider>().size = size;
        if (material != null)
            part.AddComponent<MeshRenderer>().material = material;
        return part;
    }

    /// <summary>A thin solid wire tagged "Cable" whose top runs from one point to the other.</summary>
    static GameObject Cable(string name, Transform parent, Vector3 from, Vector3 to)
    {
        Vector3 length = to - from;
        var size = new Vector3(Mathf.Max(Mathf.Abs(length.x), 0.06f), 0.04f, Mathf.Max(Mathf.Abs(length.z), 0.06f));
        var wire = Solid(name, (from + to) / 2 - new Vector3(0, 0.02f, 0), size, null, parent);
        wire.tag = "Cable";
        return wire;
    }

    /// <summary>An insulator where a wire ends, standing on its top: a drone walking the wire runs into it.</summary>
    static void Insulator(Vector3 wireEnd) =>
        Solid("Insulator", wireEnd + new Vector3(0, 0.15f, 0), new Vector3(0.3f, 0.3f, 0.3f)).tag = "Izolator";

    static void Tree(Vector3 foot, Material bark, Material branch)
    {
        Solid("Tree trunk", foot + new Vector3(0, 3, 0), new Vector3(0.5f, 6, 0.5f), bark);
        Solid("Tree crown", foot + new Vector3(0, 7, 0), new Vector3(4, 4, 4), branch);
    }

    /// <summary>count trigger boxes tagged tag under parent, one step apart from its origin.</summary>
    static void Row(Transform parent, string name, string tag, int count, Vector3 step, Vector3 size)
    {
        for (int i = 0; i < count; i++)
        {
            var piece = Wire.Make($"{name} {i + 1}", parent, step * i);
            piece.tag = tag;
            var box = piece.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = true;
        }
    }

    /// <summary>An object at from looking at to (local Z toward it).</summary>
    static GameObject Look(string name, Vector3 from, Vector3 to)
    {
        var d = to - from;
        var part = Wire.Make(name, null, from);
        const double degrees = 180 / Math.PI;
        part.transform.rotation = Quaternion.Euler((float)(-Math.Atan2(d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * degrees),
            (float)(Math.Atan2(d.x, d.z) * degrees), 0);
        return part;
    }
}
