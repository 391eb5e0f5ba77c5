/*
 * Each test opens a map by name with optional settings pairs through Sim, finds the spawned drone
 * and named scene objects, drives keys, axes and waits through Do, and checks object state,
 * on-screen texts and the lines Do returns. The L tests cover map loading: season, weather, FPS
 * counter, the chosen drone and the mission manager. The F tests cover flight, arming, camera
 * views, cable work, crashes and sounds. Each Sim is disposed by its using at the end of the test.
 * Drone() searches the scene again on every call, so it also finds a drone spawned after a reload.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The maps' and the drones' jobs (L1–L3, F1–F11), through the host's maps and prefabs.</summary>
public class FlightTests
{
    /// <summary>
    /// Height of the top of the Railway's first wire and that wire's z. PutOnCable, F5 and F11
    /// place the drone relative to these, so they must follow the map if the wire moves.
    /// </summary>
    const float RailCableTop = 11f, RailCableZ = 9.466f;

    /// <summary>
    /// The spawned drone is the first child of the spawn point. Not caching it keeps it right after
    /// the map reloads in F9.
    /// </summary>
    static GameObject Drone() => Sim.Obj("Drone spawn point").transform.GetChild(0).gameObject;

    static Rigidbody Body() => Drone().GetComponent<Rigidbody>();

    /// <summary>Sets the drone down on the Railway's first wire at x, from just above it.</summary>
    static void PutOnCable(Sim sim, float x, float drop = 0.01f)
    {
        // With the default drop the drone starts at y 11 + 0.2 + 0.01 = 11.21. Zeroing the
        // velocity and waiting 1 s lets it settle at rest, so the landing happens during that
        // wait.
        Drone().transform.position = new Vector3(x, RailCableTop + 0.2f + drop, RailCableZ);
        Body().velocity = Vector3.zero;
        sim.Do("wait 1");
    }

    [Fact]
    public void L1_RailwayAppliesSeasonWeatherFpsAndSpawnsTheChosenDrone()
    {
        // These settings should give the winter grass texture, snow without rain, a grey sun, a
        // visible FPS counter and a Muha drone. With no MissionID the mission text stays hidden.
        using var sim = new Sim("Railway", ("SeasonIndex", 1), ("WeatherIndex", 1), ("DroneIndex", 3), ("ShowFps", 1));
        Assert.Equal("Grass winter", Sim.Find<LoadLocationRailway>().Get("grassMaterial") is Material grass ? grass.GetTexture("_MainTex").name : null);
        Assert.True(Sim.Obj("Snow").activeSelf);
        Assert.False(Sim.Obj("Rain").activeSelf);
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f), Sim.Obj("Sun").GetComponent<Light>().color);
        Assert.True(Sim.Obj("FPS counter").activeSelf);
        Assert.NotNull(Drone().GetComponent<DroneControllerMuha>());
        Assert.False(Sim.Obj("Mission text").activeSelf);
    }

    [Theory]
    [InlineData(2, 1, "Rain", "MissionOneScan")]
    [InlineData(0, 0, null, "MissionInspection")]
    public void L1_OtherSeasonsRainAndTheMissionIdPicksItsManager(int season, int weather, string precipitation, string manager)
    {
        // MissionID 2 picks MissionOneScan and 3 picks MissionInspection. Season 2 with weather 1
        // should rain; season 0 with weather 0 has no precipitation.
        int mission = manager == "MissionOneScan" ? 2 : 3;
        using var sim = new Sim("Railway", ("SeasonIndex", season), ("WeatherIndex", weather), ("MissionID", mission));
        Assert.Equal(precipitation == "Rain", Sim.Obj("Rain").activeSelf);
        Assert.False(Sim.Obj("Snow").activeSelf);
        // The sun stays white exactly when nothing falls: white for the dry case, not white for
        // rain.
        Assert.Equal(precipitation == null, Sim.Obj("Sun").GetComponent<Light>().color == Color.white);
        // Comparing two bool sequences in the order Land, OneScan, Inspection requires the named
        // manager to be the only active one.
        Assert.Equal(new[] { "MissionLand", "MissionOneScan", "MissionInspection" }.Select(name => name == manager),
            new[] { "MissionLand", "MissionOneScan", "MissionInspection" }.Select(name => Sim.Obj(name).activeSelf));
        Assert.True(Sim.Obj("Mission text").activeSelf);
    }

    [Fact]
    public void L2_ForestWinterIcesTheCablesOutsideTheCamerasSpan()
    {
        using var sim = new Sim("Forest", ("SeasonIndex", 1), ("DroneIndex", 1));
        var loader = Sim.Find<LoadLocationVL>();
        var cables = (GameObject[])loader.Get("cables");
        var ices = (GameObject[])loader.Get("ices");
        Assert.True(Sim.Obj("Ice manager").activeSelf);
        // Only cable 0 keeps the plain material and an active ice object. Every later cable gets
        // the iced material, and its ice object is hidden.
        Assert.Equal("Cable", cables[0].GetComponent<MeshRenderer>().material.name);
        Assert.True(ices[0].activeSelf);
        Assert.All(cables.Skip(1), cable => Assert.Equal("Iced cable", cable.GetComponent<MeshRenderer>().material.name));
        Assert.All(ices.Skip(1), ice => Assert.False(ice.activeSelf));
        Assert.NotNull(Drone().GetComponent<DroneControllerPauk>());
    }

    [Fact]
    public void L3_GymAndHangarSpawnTheDroneAndTheHangarHandsItToTheGuide()
    {
        using var sim = new Sim("Gym", ("DroneIndex", 5), ("ShowFps", 1));
        Assert.NotNull(Drone().GetComponent<DroneControllerShmel>());
        Assert.True(Sim.Obj("FPS counter").activeSelf);
        Assert.False(Sim.Obj("MissionStartGuide").activeSelf);

        // The second Sim opens while the first is still in scope, and Drone() now finds the
        // Hangar's drone. MissionID 6 shows the guide with that drone. The FPS counter is off
        // because ShowFps is not passed.
        using var hangar = new Sim("Hangar", ("MissionID", 6));
        Assert.True(Sim.Obj("MissionStartGuide").activeSelf);
        Assert.Same(Drone(), Sim.Find<MissionStartGuide>().drone);
        Assert.False(Sim.Obj("FPS counter").activeSelf);
    }

    [Fact]
    public void F1_StrekozaArmsClimbsHoldsFliesAndResets()
    {
        using var sim = new Sim("Railway");
        var drone = Drone().GetComponent<DroneControllerStrekoza>();
        Vector3 start = drone.transform.position;
        // The first speed sample (after 0.2 s) is measured from the spawn point, not from (0, 0).
        sim.Do("wait 0.3");
        // At rest the speed reads with one decimal and a unit, e.g. "0.0m/s".
        Assert.Equal("0.0m/s", Sim.Text("Speed"));
        sim.Arm();
        Assert.True(drone.isArm);
        sim.Do("axis Throttle 1", "wait 2", "axis Throttle 0", "wait 3");
        float height = drone.transform.position.y - start.y;
        Assert.InRange(height, 1.5f, 4f);
        // Height is shown truncated to one decimal, not rounded. For a height of 2.37 this gives
        // Floor 2, then Floor(0.37 × 10) = 3, so "2.3m".
        Assert.Equal($"{Mathf.Floor(height)}.{Mathf.Floor((height - Mathf.Floor(height)) * 10)}m", Sim.Text("Height"));
        // The 2 s of throttle plus the 3 s hover make five seconds of flight, shown as "00:05".
        Assert.Equal("00:05", Sim.Text("Flight time"));
        sim.Do("wait 2");
        // With the stick back at 0 the drone must keep its height within 0.1 m for 2 s.
        Assert.InRange(drone.transform.position.y - start.y, height - 0.1f, height + 0.1f);

        // Key M switches the flight mode, and the switch shows up in Do's output.
        Assert.Contains("Flight mode: POSHOLD", sim.Do("key M"));
        sim.Do("axis Pitch 1", "wait 3");
        Assert.True(drone.transform.position.x < start.x - 1, "pitch flies toward -x");
        Assert.StartsWith("0.", Sim.Text("Speed"));
        // Full pitch moves the right stick's on-screen knob to (0, 50, 0).
        Assert.Equal(new Vector3(0, 50, 0), drone.joysticRight.transform.localPosition);
        sim.Do("axis Pitch 0", "wait 3");
        Vector3 held = drone.transform.position;
        sim.Do("wait 3");
        // In POSHOLD the drone must drift less than 5 cm over 3 s after the stick is let go.
        Assert.True(Vector3.Distance(held, drone.transform.position) < 0.05f, "POSHOLD holds position");

        sim.Do("key T");
        Assert.False(drone.isArm);
        sim.Do("key R");
        Assert.True(Vector3.Distance(start, drone.transform.position) < 0.1f);
    }

    [Fact]
    public void F1_TheArmingGestureNeedsThreeUnbrokenSecondsAndDisarmsToTheLeft()
    {
        using var sim = new Sim("Railway");
        var drone = Drone().GetComponent<DroneControllerStrekoza>();
        // Each stretch of low throttle and right yaw lasts 2 s, broken by 0.1 s. Neither reaches 3
        // s, so the drone stays disarmed.
        sim.Do("axis Throttle -1", "axis Yaw 1", "wait 2", "axis Throttle 0", "wait 0.1", "axis Throttle -1", "wait 2");
        Assert.False(drone.isArm);
        // The count restarted with the second stretch, so 2 + 1.1 = 3.1 s unbroken arms.
        sim.Do("wait 1.1");
        Assert.True(drone.isArm);
        // Throttle low and the stick held left for 3 s disarms again.
        sim.Do("axis Yaw -1", "wait 2.5");
        // 2.5 s of the left gesture is not enough; 2.5 + 0.6 = 3.1 s disarms.
        Assert.True(drone.isArm);
        sim.Do("wait 0.6");
        Assert.False(drone.isArm);
        // Letting the stick go restarts the count: 0.5 s, a pause, then 2.6 s more does not arm.
        sim.Do("axis Yaw 1", "wait 0.5", "axis Yaw 0", "wait 5", "axis Yaw 1", "wait 2.6");
        Assert.False(drone.isArm);
        sim.Do("wait 0.5");
        // After the pause, 2.6 + 0.5 = 3.1 s of unbroken gesture arms.
        Assert.True(drone.isArm);
    }

    [Fact]
    public void F1_HeightWarningNearTheCeilingAndTheCutOffAboveIt()
    {
        using var sim = new Sim("Gym");
        var drone = Drone().GetComponent<DroneControllerStrekoza>();
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 10");
        Assert.True(Sim.Obj("Height warning").activeSelf);
        // After 10 s at full throttle the warning shows and the drone is held between 6 and 7.6 m.
        // Descending for 8 s clears the warning.
        Assert.InRange(drone.transform.position.y, 6f, 7.6f);
        sim.Do("axis Throttle -1", "wait 8");
        Assert.False(Sim.Obj("Height warning").activeSelf);
    }

    [Fact]
    public void F1_DisarmedOnACableTheArrowsWalkItAndAnInsulatorCostsPoints()
    {
        using var sim = new Sim("Railway");
        var drone = Drone().GetComponent<DroneControllerStrekoza>();
        PutOnCable(sim, -340f);
        Assert.True(drone.cableDetector.GetComponent<CableTriggerController>().droneOnCable);
        sim.Do("hold UpArrow 2");
        // Holding an arrow walks about 1 m per second along the wire: UpArrow for 2 s goes from
        // −340 to about −342, then DownArrow for 1 s returns to about −341.
        Assert.InRange(drone.transform.position.x, -342.2f, -341.8f);
        sim.Do("hold DownArrow 1");
        Assert.InRange(drone.transform.position.x, -341.2f, -340.8f);
        sim.Do("hold UpArrow 10");
        // A long walk toward −x ends with a landing score of −200.
        Assert.Equal(-200, drone.cableDetector.GetComponent<CableTriggerController>().landExp);
    }

    [Fact]
    public void F2_PaukCarriesTheChosenToolWithItsCamera()
    {
        using var sim = new Sim("Railway", ("DroneIndex", 1), ("ConfigIndex", 2));
        var drone = Drone().GetComponent<DroneControllerPauk>();
        // ConfigIndex 2 shows tool 1, not tool 0, and puts that tool's camera first in the view
        // list.
        Assert.True(drone.tools[1].activeSelf);
        Assert.False(drone.tools[0].activeSelf);
        Assert.Same(drone.camerasInstruments[1], drone.cameras[0]);
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 1", "axis Throttle 0", "wait 1");
        Assert.True(drone.isArm && drone.transform.position.y > -0.5f);
    }

    [Fact]
    public void F3_MobulaArmsWithTSwitchesModesAndResets()
    {
        using var sim = new Sim("Railway", ("DroneIndex", 2));
        var drone = Drone().GetComponent<DroneControllerMobula>();
        Vector3 start = drone.transform.position;
        Assert.Equal("ACRO", Sim.Text("Flight mode"));
        // Mobula arms with key T alone, with no stick gesture. Half throttle for 2 s should lift
        // it more than 0.5 m and read "00:02".
        sim.Do("key T", "axis Throttle 0.5", "wait 2");
        Assert.True(drone.isArm);
        Assert.True(drone.transform.position.y > start.y + 0.5f);
        Assert.Equal("00:02", Sim.Text("Flight time"));
        Assert.Contains("Flight mode: HRZN", sim.Do("key M"));
        // T disarms, then R returns the drone to within 0.1 m of its spawn point.
        sim.Do("key T", "key R");
        Assert.False(drone.isArm);
        Assert.True(Vector3.Distance(start, drone.transform.position) < 0.1f);
    }

    [Fact]
    public void F4_MuhaTurnsItsCameraGimbalOnWASD()
    {
        using var sim = new Sim("Railway", ("DroneIndex", 3));
        var parts = (GameObject[])Drone().GetComponent<DroneControllerMuha>().Get("mainCameraParts");
        sim.Do("hold D 1", "hold S 2");
        // Holding D for 1 s should leave part 2 at 120° about z. Holding S for 2 s should leave
        // part 0 at 60° about y. Both are compared to 0 decimal places.
        Assert.Equal(120f, parts[2].transform.localEulerAngles.z, 0);
        Assert.Equal(60f, parts[0].transform.localEulerAngles.y, 0);
        // Only the main camera turns.
        sim.Do("key V", "hold A 1");
        // After V changes the view, holding A leaves part 2's angle at 120°.
        Assert.Equal(120f, parts[2].transform.localEulerAngles.z, 0);
    }

    [Fact]
    public void F5_PaukBallLeavesTheBallOnTheCable()
    {
        using var sim = new Sim("Railway", ("DroneIndex", 4));
        GameObject ball = Sim.Obj("Suspended ball");
        // The drone is put 0.7 m above the wire at x −90. The ball is then detached with its
        // collider on, and it stays on the wire after the drone resets.
        Drone().transform.position = new Vector3(-90, RailCableTop + 0.7f, RailCableZ);
        sim.Do("wait 1");
        Assert.Null(ball.transform.parent);
        Assert.True(ball.GetComponent<SphereCollider>().enabled);
        sim.Do("key R", "wait 1");
        Assert.True(ball.transform.position.y > RailCableTop - 0.5f, "the ball stays on the cable");
    }

    [Fact]
    public void F6_ShmelInstallsTheClampWithSpaceOnACable()
    {
        using var sim = new Sim("Railway", ("DroneIndex", 5));
        var drone = Drone().GetComponent<DroneControllerShmel>();
        GameObject clamp = Sim.Obj("Clamp module");
        // Space away from a cable must not start the module.
        sim.Do("key Space");
        Assert.False(drone.moduleIsActive);
        PutOnCable(sim, -120f);
        sim.Do("key Space", "wait 1");
        Assert.True(drone.moduleIsActive);
        // About 5.5 s after starting on the wire the clamp is detached and the module stops. The
        // clamp then stays within 0.5 m of x −120 after the reset.
        sim.Do("wait 5.5");
        Assert.Null(clamp.transform.parent);
        Assert.False(drone.moduleIsActive);
        sim.Do("key R");
        Assert.InRange(clamp.transform.position.x, -120.5f, -119.5f);
    }

    [Fact]
    public void F7_VCyclesTheDroneViewsAndGTogglesTheOperatorView()
    {
        using var sim = new Sim("Railway");
        var drone = Drone().GetComponent<DroneControllerStrekoza>();
        GameObject[] views = drone.cameras;
        Assert.False(Sim.Obj("Operator camera").activeSelf);
        // Trace: V goes from view 0 to view 1. G switches to the operator view. V is ignored
        // there, and G returns to view 1. Two more V presses go 1 → 2 → 0, wrapping after the
        // third view.
        sim.Do("key V");
        Assert.True(views[1].activeSelf && !views[0].activeSelf);
        sim.Do("key G");
        Assert.True(Sim.Obj("Operator camera").activeSelf && !views[1].activeSelf);
        // V does nothing from the operator's view; G goes back to the view it left.
        sim.Do("key V", "key G");
        Assert.Equal(1, drone.activeCamera);
        Assert.True(views[1].activeSelf && !Sim.Obj("Operator camera").activeSelf);
        sim.Do("key V", "key V");
        Assert.Equal(0, drone.activeCamera);
        Assert.True(views[0].activeSelf && !views[2].activeSelf);
    }

    [Fact]
    public void F8_KeyThreeTogglesTheFreeCamera()
    {
        using var sim = new Sim("Railway");
        GameObject free = Sim.Obj("Free camera"), view = Drone().GetComponent<DroneControllerStrekoza>().cameras[0];
        Vector3 start = free.transform.position;
        sim.Do("key Alpha3");
        Assert.True(free.GetComponent<Camera>().enabled);
        Assert.False(view.activeSelf);
        sim.Do("axis Vertical 1", "wait 1", "axis Vertical 0");
        // Vertical held for 1 s moves the free camera 29–31 m, about 30 per second.
        Assert.InRange(Vector3.Distance(start, free.transform.position), 29f, 31f);
        sim.Do("key Alpha3");
        Assert.False(free.GetComponent<Camera>().enabled);
        Assert.True(view.activeSelf);
    }

    [Fact]
    public void F9_ASlowTouchShowsANoticeThatHidesAndAFastOneCrashesAndReloads()
    {
        using var sim = new Sim("Hangar");
        GameObject drone = Drone();
        // Set against the wall at x 20 (its collision detector reaches 0.45 out): a touch at rest.
        drone.transform.position = new Vector3(19.6f, 0.2f, 0);
        // The first touch at rest shows a collision notice with its penalty.
        Assert.Contains("Notification: Столкновение / -100exp", sim.Do("wait 2"));
        // Stepping back 0.6 m and touching again after 0.1 s keeps the notice 2 s later. It hides
        // within the next 1.5 s.
        drone.transform.position = new Vector3(19f, 0.2f, 0);
        sim.Do("wait 0.1");
        drone.transform.position = new Vector3(19.6f, 0.2f, 0);
        sim.Do("wait 2");
        Assert.True(Sim.Obj("Notification").activeSelf, "a repeated hit keeps the notice");
        sim.Do("wait 1.5");
        Assert.False(Sim.Obj("Notification").activeSelf);

        // From x 18.8 at 3 m/s the drone reaches the wall fast enough to crash within 0.5 s and
        // sets its fire effect active.
        drone.transform.position = new Vector3(18.8f, 2, 0);
        Body().velocity = new Vector3(3, 0, 0);
        Assert.Contains("Fail text: Дрон разбит", sim.Do("wait 0.5"));
        Assert.True(drone.GetComponent<DroneControllerStrekoza>().fire.activeSelf);
        // The fade starts 4.2 s after the crash and the map reloads at 5 s.
        sim.Do("wait 3.5");
        // Trace from the crash: at 0.5 + 3.5 = 4.0 s there is no fade yet. At 4.8 s the black
        // panel shows. The reload appears in output during the wait that ends at 5.5 s.
        Assert.False(Sim.Obj("Black Panel").activeSelf);
        sim.Do("wait 0.8");
        Assert.True(Sim.Obj("Black Panel").activeSelf);
        Assert.Contains("scene Hangar", sim.Do("wait 0.7"));
        // Drone() now finds the reloaded drone, whose fire is off again.
        Assert.False(Drone().GetComponent<DroneControllerStrekoza>().fire.activeSelf);
    }

    [Fact]
    public void F10_CableLandingIsGradedAndWalkingInspectsTheMarkers()
    {
        using var sim = new Sim("Railway", ("MissionID", 2));
        var detector = Drone().GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>();
        // Off the ground first, so the mission's take-off notice comes before the landing's.
        Drone().transform.position += new Vector3(0, 1, 0);
        sim.Do("wait 0.1");
        // x −81.5 should give the best landing grade in the notification.
        PutOnCable(sim, -81.5f);
        Assert.True(detector.droneOnCable);
        Assert.Contains("Отличная посадка", Sim.Text("Notification"));
        sim.Do("hold UpArrow 3");
        Transform markers = Sim.Obj("Cable marker").transform;
        int hidden = Enumerable.Range(0, markers.childCount).Count(i => !markers.GetChild(i).gameObject.activeSelf);
        // Walking for 3 s should hide 12 to 16 marker children, and the detector's count must
        // match exactly the hidden ones.
        Assert.InRange(hidden, 12, 16);
        Assert.Equal(hidden, detector.inspectedCable);
    }

    [Fact]
    public void F11_MotorsImpactsCableContactAndCrashAreHeard()
    {
        using var sim = new Sim("Railway");
        // Arming, disarming, a 0.15 m drop and a 1 m drop should give MotorsOn, MotorsOff,
        // CollisionSoft and CollisionHard. Settling on the wire should give CableContact.
        Assert.Contains("sound MotorsOn", sim.Arm());
        Assert.Contains("sound MotorsOff", sim.Do("key T", "wait 1"));
        Drone().transform.position += new Vector3(0, 0.15f, 0);
        Assert.Contains("sound CollisionSoft", sim.Do("wait 1"));
        Drone().transform.position += new Vector3(0, 1f, 0);
        Assert.Contains("sound CollisionHard", sim.Do("wait 1"));
        Drone().transform.position = new Vector3(-90, RailCableTop + 0.21f, RailCableZ);
        Assert.Contains("sound CableContact", sim.Do("wait 1"));
        // Moving at 3 m/s along +z from z 10.6 should crash within 1.5 s and play the crash sound.
        Drone().transform.position = new Vector3(-80, 5, 10.6f);
        Body().velocity = new Vector3(0, 0, 3);
        Assert.Contains("sound Crash", sim.Do("wait 1.5"));
    }
}
