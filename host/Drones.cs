using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The six drone prefabs, index = drone id: 0 Strekoza, 1 Pauk, 2 Mobula, 3 Muha, 4 PaukBall,
/// 5 Shmel. Each holds what its controller, its CollisionDetect script, its cable detector and
/// DroneSound use.
/// </summary>
/// <remarks>
/// Local frame of a standing drone (root rotation (-90, 90, 0), the pose R resets to): local Z is
/// the lift axis (world up), local Y the nose (world -x), local X world -z. The root is the body
/// centre; the landing gear reaches <see cref="StandHeight"/> below it. Colliders, bottom to top:
/// cable detector (trigger, 0.05 below the gear, so it overlaps a cable the drone rests on),
/// landing gear (solid), collision detector (trigger, 0.15 above the gear's bottom and wider than
/// it: clear of the ground, a cable and its markers, but first to touch a wall). The Mobula has
/// the landing gear only: its controller has no cable or collision detector.
/// </remarks>
internal static class Drones
{
    internal static readonly Quaternion Level = Quaternion.Euler(-90, 90, 0);
    internal const float StandHeight = 0.2f;

    // PID arrays are [integral, P, I, D, previous input, input], run every 0.01 s step. Height
    // input is metres, output throttle units; position input is centimetres, output degrees of tilt.
    // Mass is chosen so that the controller's base thrust (20) balances gravity, hence the same
    // gains suit every stabilised drone.
    static float[] HeightPid() => new float[] { 0, 30, 5, 16, 0, 0 };
    static float[] HoldPid() => new float[] { 0, 0.2f, 0, 0.02f, 0, 0 };
    const float Drag = 2f;

    internal static GameObject[] Build() =>
        new[] { Strekoza(), Pauk(), Mobula(), Muha(), PaukBall(), Shmel() };

    static GameObject Strekoza()
    {
        var kit = new Kit("Strekoza", 40 / 9.81f, Drag, 4);
        var controller = kit.Controller<DroneControllerStrekoza>();
        kit.Stabilised(controller, kit.CableDetector(false));
        kit.CollisionDetector<CollisionDetectStrekoza>();
        return kit.Root;
    }

    static GameObject Pauk()
    {
        var kit = new Kit("Pauk", 40 / 9.81f, Drag, 8);
        var controller = kit.Controller<DroneControllerPauk>();
        kit.Stabilised(controller, kit.CableDetector(true));
        kit.CollisionDetector<CollisionDetectPauk>();
        // The menu's tools 1 and 2: shown under the body with their own camera, which takes view 0.
        string[] tools = { "Cable scraper", "Impact tool" };
        var toolObjects = new GameObject[2];
        var toolCameras = new GameObject[2];
        for (int i = 0; i < 2; i++)
        {
            toolObjects[i] = Part(tools[i], kit.Root, new Vector3(0, 0.2f, -0.12f));
            toolCameras[i] = Camera(tools[i] + " camera", toolObjects[i], new Vector3(0, 0.1f, 0.05f),
                Quaternion.Euler(25, -90, 0), Level);
            toolObjects[i].SetActive(false);
        }
        controller.Set("tools", toolObjects).Set("camerasInstruments", toolCameras);
        return kit.Root;
    }

    static GameObject Mobula()
    {
        // No height hold: lift is throttle / 90 along local Z, so throttle 60 (stick centred) hovers.
        var kit = new Kit("Mobula", 60f / 90 / 9.81f, 1f, 4);
        kit.Controller<DroneControllerMobula>()
            .Set("cameras", kit.Cameras).Set("propellers", kit.Propellers).Set("accelerometr", kit.Accelerometer)
            .Set("joysticLeft", kit.StickLeft).Set("joysticRight", kit.StickRight)
            .Set("emergencyHeight", kit.Warning).Set("flightModeText", kit.Hud("Flight mode", "ACRO", 0))
            .Set("flightTime", kit.Hud("Flight time", "00:00", 1));
        return kit.Root;
    }

    static GameObject Muha()
    {
        var kit = new Kit("Muha", 40 / 9.81f, Drag, 4, gimbal: true);
        var controller = kit.Controller<DroneControllerMuha>();
        kit.Stabilised(controller, null);
        kit.CollisionDetector<CollisionDetectMuha>();
        controller.Set("mainCameraParts", kit.Gimbal);
        return kit.Root;
    }

    static GameObject PaukBall()
    {
        var kit = new Kit("PaukBall", 40 / 9.81f, Drag, 8);
        var controller = kit.Controller<DroneControllerPaukBall>();
        kit.Stabilised(controller, kit.CableDetector(false));
        kit.CollisionDetector<CollisionDetectPaukBall>();
        // The ball hangs ahead of the landing gear, lowest of all, so it meets a cable first; once
        // it is left on the cable it does not sit under the gear.
        var ball = Part("Suspended ball", kit.Root, new Vector3(0, 0.4f, -0.3f));
        var sphere = ball.AddComponent<SphereCollider>();
        sphere.radius = 0.06f;
        sphere.enabled = false;
        var sensor = Trigger("Ball sensor", ball, Vector3.zero, new Vector3(0.12f, 0.12f, 0.12f));
        sensor.AddComponent<BallCableTriggerController>().Set("ball", ball);
        Part("Ball line", kit.Root, new Vector3(0, 0.4f, -0.12f));
        return kit.Root;
    }

    static GameObject Shmel()
    {
        // Lift is levelThrottle * 0.7: base 20 gives 14.
        var kit = new Kit("Shmel", 14 / 9.81f, Drag, 4);
        var controller = kit.Controller<DroneControllerShmel>();
        kit.Stabilised(controller, kit.CableDetector(false));
        kit.CollisionDetector<CollisionDetectShmel>();
        // moduleParts: 0 and 1 the jaws, 2 the opposite jaw (turned about local X), 3 the clamp
        // module that is left on the cable, 4 and 5 its latches.
        var module = Part("Clamp holder", kit.Root, new Vector3(0, 0, -0.12f));
        var parts = new GameObject[6];
        parts[0] = Part("Jaw left", module, new Vector3(0.08f, 0, 0));
        parts[1] = Part("Jaw right", module, new Vector3(-0.08f, 0, 0));
        parts[2] = Part("Jaw back", module, new Vector3(0, -0.08f, 0));
        parts[3] = Part("Clamp module", module, new Vector3(0, 0, -0.05f));
        parts[4] = Part("Clamp latch front", parts[3], new Vector3(0, 0.04f, 0));
        parts[5] = Part("Clamp latch back", parts[3], new Vector3(0, -0.04f, 0));
        foreach (int i in new[] { 0, 1 })
            parts[i].transform.localEulerAngles = new Vector3(12.266f, 0, 0);
        parts[2].transform.localEulerAngles = new Vector3(-12.266f, 0, 0);
        controller.Set("moduleParts", parts);
        return kit.Root;
    }

    /// <summary>A plain child object at a local position.</summary>
    static GameObject Part(string name, GameObject parent, Vector3 position) =>
        Wire.Make(name, parent.transform, position);

    static GameObject Trigger(string name, GameObject parent, Vector3 position, Vector3 size)
    {
        var part = Part(name, parent, position);
        var box = part.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = true;
        return part;
    }

    /// <summary>
    /// A camera child whose world rotation, while the drone stands level, is the given one
    /// (Unity cameras look along their local Z).
    /// </summary>
    static GameObject Camera(string name, GameObject parent, Vector3 position, Quaternion world, Quaternion parentWorld)
    {
        var part = Part(name, parent, position);
        part.transform.localRotation = Quaternion.Inverse(parentWorld) * world;
        part.AddComponent<UnityEngine.Camera>();
        return part;
    }

    /// <summary>The parts every drone has, and the wiring common to the stabilised controllers.</summary>
    sealed class Kit
    {
        internal readonly GameObject Root, Accelerometer, TargetPoint, Fire, StickLeft, StickRight, Warning;
        internal readonly GameObject[] Cameras, Propellers, Gimbal;
        readonly GameObject hud;

        internal Kit(string name, float mass, float drag, int propellers, bool gimbal = false)
        {
            Root = Engine.CreatePrefab(name);
            Root.transform.localRotation = Level;
            Accelerometer = Part("Accelerometer", Root, Vector3.zero);
            // Read as a world rotation: identity while the drone stands level (on a spawn point
            // that is not turned; a turn about y leaves the tilt angles the controllers read at 0).
            Accelerometer.transform.localRotation = Quaternion.Inverse(Level);
            TargetPoint = Part("Target point", Root, Vector3.zero);
            Fire = Part("Fire", Root, new Vector3(0, 0, 0.1f));
            Fire.SetActive(false);

            Propellers = new GameObject[propellers];
            for (int i = 0; i < propellers; i++)
            {
                // Quad: the four corners; octo: two rings of four, the second one further out.
                double angle = (45 + 90 * (i % 4)) * Math.PI / 180;
                float radius = i < 4 ? 0.3f : 0.42f;
                Propellers[i] = Part("Propeller " + (i + 1), Root,
                    new Vector3(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle), i < 4 ? 0.08f : 0.04f));
            }

            // Views 0 (front), 1 (down) and 2 (chase); the last slot is the operator's camera, which
            // DroneCameraSwitcher puts there. Only view 0 is on at the start.
            GameObject front;
            if (gimbal)
            {
                // Muha: 2 pans (local Z, 90 at rest), 0 tilts (local Y), 1 is the arm between them.
                Gimbal = new GameObject[3];
                Gimbal[2] = Part("Gimbal pan", Root, new Vector3(0, 0.15f, -0.05f));
                Gimbal[2].transform.localEulerAngles = new Vector3(0, 0, 90);
                Gimbal[1] = Part("Gimbal arm", Gimbal[2], Vector3.zero);
                Gimbal[0] = Part("Gimbal tilt", Gimbal[1], Vector3.zero);
                front = Camera("Camera front", Gimbal[0], Vector3.zero, Quaternion.Euler(10, -90, 0),
                    Level * Quaternion.Euler(0, 0, 90));
            }
            else
                front = Camera("Camera front", Root, new Vector3(0, 0.25f, 0), Quaternion.Euler(10, -90, 0), Level);
            Cameras = new[]
            {
                front,
                Camera("Camera down", Root, new Vector3(0, 0, -0.1f), Quaternion.Euler(90, -90, 0), Level),
                Camera("Camera chase", Root, new Vector3(0, -3, 1.2f), Quaternion.Euler(15, -90, 0), Level),
                null,
            };
            Cameras[1].SetActive(false);
            Cameras[2].SetActive(false);

            // Body and motor sound: the controller enables the source when armed.
            var body = Root.AddComponent<Rigidbody>();
            body.mass = mass;
            body.drag = drag;
            Root.AddComponent<AudioSource>().enabled = false;
            var gear = Root.AddComponent<BoxCollider>();
            gear.center = new Vector3(0, 0, 0.05f - StandHeight);
            gear.size = new Vector3(0.5f, 0.5f, 0.1f);

            // HUD: flight texts, the two stick diagrams with their markers, the height warning.
            hud = Part("HUD", Root, Vector3.zero);
            hud.AddComponent<Canvas>();
            StickLeft = Stick("Left stick", -1);
            StickRight = Stick("Right stick", 1);
            Warning = Part("Height warning", hud, new Vector3(0, 200, 0));
            Warning.AddComponent<Text>();
            Warning.AddComponent<TextTranslator>().Set("text", new[] { "Превышена допустимая высота!", "Height limit!" });
            Warning.SetActive(false);
        }

        GameObject Stick(string name, int side)
        {
            var panel = Part(name, hud, new Vector3(side * 300, -250, 0));
            panel.AddComponent<Image>();
            var marker = Part(name + " marker", panel, Vector3.zero);
            marker.AddComponent<Image>();
            return marker;
        }

        /// <summary>A HUD text in the top-left column.</summary>
        internal Text Hud(string name, string text, int row)
        {
            var label = Part(name, hud, new Vector3(-400, 250 - 30 * row, 0)).AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>
        /// Called before the CollisionDetect child is made, so that on the copies the controller's
        /// Start (which finds the scene's notice objects) runs before the one reading them.
        /// </summary>
        internal T Controller<T>() where T : MonoBehaviour => Root.AddComponent<T>();

        internal GameObject CableDetector(bool antiIce)
        {
            var detector = Trigger("Cable detector", Root, new Vector3(0, 0, -StandHeight), new Vector3(0.5f, 0.3f, 0.1f));
            detector.AddComponent<CableTriggerController>().Set("drone", Root).Set("antiIce", antiIce);
            return detector;
        }

        internal void CollisionDetector<T>() where T : MonoBehaviour =>
            Trigger("Collision detector", Root, new Vector3(0, 0, 0.05f), new Vector3(0.9f, 0.9f, 0.2f))
                .AddComponent<T>().Set("drone", Root).Set("fire", Fire);

        /// <summary>The fields the ALTHOLD/POSHOLD controllers share.</summary>
        internal void Stabilised(MonoBehaviour controller, GameObject detector)
        {
            controller.Set("cameras", Cameras).Set("propellers", Propellers)
                .Set("accelerometr", Accelerometer).Set("targetPointObject", TargetPoint).Set("fire", Fire)
                .Set("joysticLeft", StickLeft).Set("joysticRight", StickRight).Set("emergencyHeight", Warning)
                .Set("flightModeText", Hud("Flight mode", "ALTHOLD", 0)).Set("heightText", Hud("Height", "0.0m", 1))
                .Set("speedText", Hud("Speed", "0.0m/s", 2)).Set("flightTime", Hud("Flight time", "00:00", 3))
                .Set("heightPID", HeightPid()).Set("xPID", HoldPid()).Set("yPID", HoldPid());
            if (detector != null)
                controller.Set("cableDetector", detector);
        }
    }
}
