using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The missions (X1–X6), each run from its map through its steps to the results screen, then the
/// mission rules where a fault could hide: cable landing grades, the guide's step conditions, the ice queue.
/// </summary>
public class MissionTests
{
    const string StarsPrompt = "Облетите ангар и соберите все звёзды.";

    static string Invariant(FormattableString command) => FormattableString.Invariant(command);

    /// <summary>The results screen, in Russian or, with english, in English.</summary>
    static void AssertResults(string experience, bool english = false)
    {
        Assert.True(Sim.Obj("Mission results").activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Matches(english ? @"^Time: \d+:\d\d\.\d{3} s$" : @"^Затрачено: \d+:\d\d\.\d{3} c$", Sim.Text("Mission time"));
        if (experience != null)
            Assert.Equal((english ? "Dialed: " : "Набрано: ") + experience + "exp", Sim.Text("Mission experience"));
    }

    /// <summary>Railway: climbs to about 12 m over the pad, flies 3.6 m ahead (above the first wire,
    /// short of its markers), lands on the wire gently, stops the motors and walks to the last marker.</summary>
    static void LandOnTheFirstWireAndWalkItsMarkers(Sim sim)
    {
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 6", "axis Throttle 0", "wait 3", "axis Pitch 1", "wait 2", "axis Pitch 0", "wait 3",
            "axis Throttle -0.1", "wait 8", "key T");
        Assert.Equal("Мягкая посадка\n+140exp", Sim.Text("Notification"));
        // 20.5 m along the wire reaches 99 of the 100 markers (walking back over some of them does
        // not count them again): the section waits for the last one.
        sim.Do("hold UpArrow 20.5", "hold DownArrow 1", "hold UpArrow 1");
        Assert.Equal(99, Sim.Find<CableTriggerController>().inspectedCable);
    }

    /// <summary>Forest: climbs past 14 m, stops the motors, then walks each of the six phases of the
    /// pad's span along its 92 markers or ice pieces and goes back to the pad with R.</summary>
    static void WalkTheSixPhases(Sim sim, GameObject drone)
    {
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 6.5", "axis Throttle 0", "wait 3", "key T");
        for (int phase = 0; phase < 6; phase++)
        {
            // Put straight onto the phase, 4 cm above it and short of its row (finding a 6 cm wire by
            // the sticks would be a long search); it lands by itself.
            drone.transform.position = new Vector3(-10 - 2 * phase, 15.24f, -2.5f);
            drone.GetComponent<Rigidbody>().velocity = Vector3.zero;
            // 11.2 m reaches 91 of the 92 pieces: the phase is not counted before the last one.
            sim.Do("wait 0.5", "hold UpArrow 11.2");
            Assert.Equal(91, Sim.Find<CableTriggerController>().inspectedCable);
            sim.Do("hold UpArrow 0.8");
        }
        sim.Do("key R", "wait 1.1");
    }

    /// <summary>Hangar: steers with the sticks to a point (pitch forward is world -x, roll right +z) until
    /// the drone is there and nearly still.</summary>
    static void FlyTo(Sim sim, float x, float y, float z)
    {
        var drone = Sim.Find<DroneControllerStrekoza>().transform;
        var body = drone.GetComponent<Rigidbody>();
        for (int i = 0; i < 300; i++)
        {
            Vector3 error = new Vector3(x, y, z) - drone.position, v = body.velocity;
            if (error.magnitude < 0.3f && v.magnitude < 0.3f)
                break;
            sim.Do(Invariant($"axis Pitch {Mathf.Clamp(0.8f * v.x - 0.5f * error.x, -1, 1)}"),
                Invariant($"axis Roll {Mathf.Clamp(0.5f * error.z - 0.8f * v.z, -1, 1)}"),
                Invariant($"axis Throttle {Mathf.Clamp(error.y, -1, 1)}"), "wait 0.1");
        }
        sim.Do("axis Pitch 0", "axis Roll 0", "axis Throttle 0");
    }

    [Fact]
    public void X1_MissionLandFliesOutAndBackLandsOnThePadAndEndsASecondAfterDisarming()
    {
        using var sim = new Sim("Railway", ("MissionID", 1), ("DroneIndex", 0));
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 1.5", "axis Throttle 0", "wait 3",
            "axis Pitch 1", "wait 2", "axis Pitch 0", "wait 3", "key V", "key V",
            "axis Pitch -1", "wait 2", "axis Pitch 0", "wait 3", "axis Throttle -1", "wait 4");
        Assert.Equal("Отлично! Теперь отключите моторы, снова нажав клавишу «T»", Sim.Text("Mission text"));
        // Waited so that the time ends in under 100 ms (23.319 s without it): still three digits.
        sim.Do("wait 0.78", "key T", "wait 0.9");
        Assert.False(Sim.Obj("Mission results").activeSelf);
        sim.Do("wait 0.2");
        AssertResults("800");
        Assert.EndsWith(".099 c", Sim.Text("Mission time"));
    }

    [Fact]
    public void X2_MissionOneScanCountsTakeoffLandingAndInspectionOnceEach()
    {
        using var sim = new Sim("Railway", ("MissionID", 2), ("DroneIndex", 0));
        LandOnTheFirstWireAndWalkItsMarkers(sim);
        Assert.StartsWith("Остановите моторы", Sim.Text("Mission text"));
        sim.Do("hold UpArrow 0.5");
        Assert.StartsWith("Задание выполнено.", Sim.Text("Mission text"));
        sim.Do("key R", "wait 1.1");
        AssertResults("590");   // 50 takeoff + 140 landing + 400 inspection
    }

    [Fact]
    public void X3_MissionInspectionMovesTheMarkedSectionFourTimesAlongTheWire()
    {
        using var sim = new Sim("Railway", ("MissionID", 3), ("DroneIndex", 0));
        LandOnTheFirstWireAndWalkItsMarkers(sim);
        sim.Do("hold UpArrow 240.5");
        Assert.Equal(-322f, Sim.Obj("Cable marker").transform.position.x, 3);
        sim.Do("key R", "wait 1.1");
        AssertResults("2190");  // 50 + 140 + 5 × 400
    }

    [Fact]
    public void X4_MissionVLdeicingClearsTheIceOfSixPhasesWithPauk()
    {
        using var sim = new Sim("Forest", ("MissionID", 4), ("SeasonIndex", 1), ("WeatherIndex", 0), ("DroneIndex", 1));
        WalkTheSixPhases(sim, Sim.Find<DroneControllerPauk>().gameObject);
        AssertResults("3950");  // 50 + 6 × (250 landing + 400 phase)
    }

    [Fact]
    public void X5_MissionVLinspectingChecksTheMarkersOfSixPhasesWithStrekoza()
    {
        using var sim = new Sim("Forest", ("MissionID", 5), ("SeasonIndex", 2), ("WeatherIndex", 1), ("DroneIndex", 0), ("language", 1));
        WalkTheSixPhases(sim, Sim.Find<DroneControllerStrekoza>().gameObject);
        AssertResults("3950", english: true);
    }

    [Fact]
    public void X6_MissionStartGuideResumesAtTheStarsAfterACrashAndEndsOnceAllThreeAreCollected()
    {
        using var sim = new Sim("Hangar", ("MissionID", 6), ("DroneIndex", 0));
        sim.Do("key Return", "axis Yaw 0.6", "wait 0.1", "axis Yaw 0", "wait 4", "key Return", "key Return");
        Assert.StartsWith("Чтобы запустить моторы", Sim.Text("Mission text"));   // the sticks are centred
        sim.Arm();
        sim.Do("axis Throttle 1", "wait 1.6", "axis Throttle 0", "wait 0.5", "key Return", "key Return", "key Return");
        Assert.Equal(StarsPrompt, Sim.Text("Mission text"));
        FlyTo(sim, 4, 3, 0);
        FlyTo(sim, -6, 3.5f, 6);
        Assert.Equal(2, Sim.Find<MissionStartGuide>().collectedCheckpoints);

        // Into the far wall: the crash reloads the scene 5 s later, and the guide resumes at the stars.
        Assert.Contains("scene Hangar", sim.Do("axis Pitch 1", "wait 10", "axis Pitch 0", "wait 5"));
        Assert.Equal(StarsPrompt, Sim.Text("Mission text"));
        Assert.Equal(0, Sim.Find<MissionStartGuide>().collectedCheckpoints);
        sim.Arm();
        FlyTo(sim, 4, 3, 0);
        FlyTo(sim, -6, 3.5f, 6);
        FlyTo(sim, -6, 2.5f, -6);
        Assert.Equal("Чтобы посадить дрон, опустите левый стик.", Sim.Text("Mission text"));
        sim.Do("axis Throttle -1", "wait 4");
        AssertResults(null);
        Assert.Equal(0, PlayerPrefs.GetInt("chekpoint"));
    }

    [Fact]
    public void CableLandingIsGradedByTheSpeedAtContact()
    {
        using var sim = new Sim("Railway");
        var drone = Sim.Find<DroneControllerStrekoza>();
        var body = drone.GetComponent<Rigidbody>();
        // Without gravity and drag the drone meets the wire at exactly the speed it is given.
        body.useGravity = false;
        body.drag = 0;
        foreach (var (speed, notice) in new[] { (0.14f, "Отличная посадка!\n+250exp"), (0.15f, "Мягкая посадка\n+140exp"),
                     (0.49f, "Мягкая посадка\n+140exp"), (0.5f, "Жёсткая посадка\n+80exp") })
        {
            // The cable detector 2 cm above the first wire.
            drone.transform.position = new Vector3(-200, 11.27f, 9.466f);
            body.velocity = new Vector3(0, -speed, 0);
            sim.Do("wait 0.5");
            Assert.Equal(notice, Sim.Text("Notification"));
            Assert.True(drone.cableDetector.GetComponent<CableTriggerController>().droneOnCable);
        }
    }

    [Fact]
    public void StartGuideStickCheckNeedsYawBeyondTwoTenthsThenBackWithinOneTenthAfterFourSeconds()
    {
        using (var sim = new Sim("Hangar", ("MissionID", 6), ("DroneIndex", 0)))
        {
            sim.Do("key Return", "axis Yaw 0.6", "wait 0.1", "axis Yaw 0", "wait 3.6");
            Assert.StartsWith("Проверьте пульт", Sim.Text("Mission text"));
            sim.Do("wait 0.4");
            Assert.StartsWith("Левый стик", Sim.Text("Mission text"));
        }
        using (var sim = new Sim("Hangar", ("MissionID", 6), ("DroneIndex", 0)))
        {
            // The stick's -1..1 reads as -0.5..0.5: 0.38 is yaw 0.19.
            sim.Do("key Return", "axis Yaw 0.38", "wait 0.2", "axis Yaw 0", "wait 4.5");
            Assert.StartsWith("Проверьте пульт", Sim.Text("Mission text"));
            sim.Do("axis Yaw -0.42", "wait 0.1", "axis Yaw 0.22", "wait 0.5");
            Assert.StartsWith("Проверьте пульт", Sim.Text("Mission text"));
            sim.Do("axis Yaw -0.18", "wait 0.1");
            Assert.StartsWith("Левый стик", Sim.Text("Mission text"));
        }
    }

    [Fact]
    public void StartGuideStarStepNeedsAllThreeStarsEachCountedOnce()
    {
        using var sim = new Sim("Hangar", ("MissionID", 6), ("DroneIndex", 0), ("chekpoint", 12));
        sim.Do("wait 0.1");
        Assert.Equal(StarsPrompt, Sim.Text("Mission text"));
        var guide = Sim.Find<MissionStartGuide>();
        var drone = Sim.Find<DroneControllerStrekoza>().transform;
        void Visit(int star)
        {
            // Put straight into the star, then 2 m below it, clear of it.
            drone.position = Sim.Obj("Star " + star).transform.position;
            sim.Do("wait 0.1");
            drone.position += new Vector3(0, -2, 0);
            sim.Do("wait 0.1");
        }
        Visit(1);
        Visit(1);
        Assert.Equal(1, guide.collectedCheckpoints);
        Assert.False(Sim.Obj("Star 1").activeSelf);
        Visit(2);
        Assert.Equal(StarsPrompt, Sim.Text("Mission text"));
        Visit(3);
        Assert.InRange(PlayerPrefs.GetInt("chekpoint"), 13, 14);
    }

    [Fact]
    public void IceKnockedOffFallsThreeAtATimeAndIsGoneFiveSecondsLater()
    {
        using var sim = new Sim("Forest", ("SeasonIndex", 1), ("DroneIndex", 1));
        var drone = Sim.Find<DroneControllerPauk>();
        var detector = drone.cableDetector.GetComponent<CableTriggerController>();
        var row = Sim.Obj("Phase 1 ice").transform;
        var ice = Enumerable.Range(0, 4).Select(i => row.GetChild(i).gameObject).ToArray();
        // Put straight onto the first phase, short of its ice, then walk it piece by piece.
        drone.transform.position = new Vector3(-10, 15.24f, -2.5f);
        sim.Do("wait 0.5");
        float second = 0;
        for (int n = 0; n < 4; n++)
        {
            for (int step = 0; step < 50 && detector.inspectedCable <= n; step++)
                sim.Do("hold UpArrow 0.02");
            if (n == 1)
                second = Time.time;
            if (n == 2)
                Assert.True(ice[0] && ice[1] && ice[2] && ice[0].transform.position.y < 14);
        }
        Assert.False(ice[0]);   // the fourth piece pushes out the oldest one still falling
        Assert.True(ice[1] && ice[2] && ice[3]);
        sim.Do(Invariant($"wait {second + 4.9f - Time.time}"));
        Assert.True(ice[1]);
        sim.Do("wait 0.2");
        Assert.False(ice[1]);
        Assert.True(ice[3]);
        sim.Do("wait 0.5");
        Assert.False(ice[2] || ice[3]);
        Assert.Equal(4, detector.inspectedCable);
    }
}
