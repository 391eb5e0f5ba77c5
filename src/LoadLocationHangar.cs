using UnityEngine;

/// <summary>
/// Scene setup of the indoor maps (Gym and Hangar): spawns the chosen drone and, in a mission,
/// hands it to the start guide and activates it. No seasons or weather indoors.
/// </summary>
public class LoadLocationHangar : MonoBehaviour
{
    [SerializeField] private GameObject fpsCounter;
    [SerializeField] private GameObject missionText;
    [SerializeField] private GameObject missionManager;
    [SerializeField] private GameObject[] drones;
    [SerializeField] private Transform droneSpawnPoint;

    private void Start()
    {
        if (SimulatorSettings.ShowFps)
        {
            fpsCounter.SetActive(true);
        }

        // DroneIndex picks the prefab, which is spawned as a child of the spawn point.
        GameObject drone = Instantiate(drones[PlayerPrefs.GetInt("DroneIndex", 0)], droneSpawnPoint);
        // MissionID 0 starts no mission; any other id here is MissionStartGuide.
        if (PlayerPrefs.GetInt("MissionID", 0) != 0)
        {
            missionManager.GetComponent<MissionStartGuide>().drone = drone;
            missionText.SetActive(true);
            // Activated only after drone is assigned, because the manager's Start reads drone as
            // soon as it is enabled.
            missionManager.SetActive(true);
        }
        // -1 uses the platform's default frame rate instead of a fixed cap.
        Application.targetFrameRate = -1;
    }
}
