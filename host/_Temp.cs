using UnityEngine;

// Temporary: empty stand-ins until host/Drones.cs and host/Maps.cs land. Delete then.
internal static class Drones { internal static GameObject[] Build() => new GameObject[6]; }
internal static class Maps
{
    internal static void BuildRailway(GameObject[] drones) { }
    internal static void BuildForest() { }
    internal static void BuildGym() { }
    internal static void BuildHangar() { }
}
