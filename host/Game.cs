using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the simulator as Unity's player does: a fresh engine, the six drone prefabs, the five
/// scenes in build order, then the scripts' start-up methods and the first scene.
/// </summary>
public static class Game
{
    public static GameObject[] DronePrefabs;

    /// <summary>The frame at whose end the last scene was loaded.</summary>
    internal static int LoadedFrame;

    /// <summary>The scenes in build order.</summary>
    internal static readonly string[] SceneNames = { "Menu", "Railway", "Forest", "Gym", "Hangar" };

    public static void Start(string dataPath, int firstScene = 0)
    {
        Engine.Reset(dataPath);
        SceneManager.sceneLoaded += (scene, mode) => LoadedFrame = Time.frameCount;
        DronePrefabs = Drones.Build();
        Action[] builds =
        {
            MenuScene.Build, Maps.BuildRailway, Maps.BuildForest, Maps.BuildGym, Maps.BuildHangar
        };
        for (int i = 0; i < builds.Length; i++)
            Engine.RegisterScene(SceneNames[i], builds[i]);
        Engine.Start(typeof(SimulatorSettings).Assembly, firstScene);
    }
}
