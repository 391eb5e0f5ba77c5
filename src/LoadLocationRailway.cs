/*
 * Sets up the railway scene at start from choices stored in PlayerPrefs. It swaps the main
 * textures of four shared materials for the chosen season and dims the sun, adding snow or rain,
 * when the weather is not the default. It shows the FPS counter if enabled and spawns the chosen
 * drone prefab. When a mission is chosen, it hands that drone to the matching mission manager
 * before activating it.
 */
using UnityEngine;

public class LoadLocationRailway : MonoBehaviour
{
    [SerializeField] private Material grassMaterial;
    [SerializeField] private Material ballastMaterial;
    [SerializeField] private Material treeBarkMaterial;
    [SerializeField] private Material treeBranch;
    [SerializeField] private Texture[] summer;
    [SerializeField] private Texture[] winter;
    [SerializeField] private Texture[] autumn;
    [SerializeField] private GameObject fpsCounter;
    [SerializeField] private GameObject missionText;
    [SerializeField] private GameObject missionManager1;
    [SerializeField] private GameObject missionManager2;
    [SerializeField] private GameObject missionManager3;
    [SerializeField] private GameObject sun;
    [SerializeField] private GameObject rain;
    [SerializeField] private GameObject snow;
    [SerializeField] private GameObject[] drones;
    [SerializeField] private GameObject[] missionManagers;
    [SerializeField] private Transform droneSpawnPoint;

    private void Start()
    {
        // SeasonIndex 0, 1 and 2 pick summer, winter and autumn; any other value leaves the
        // materials as they are.
        var season = PlayerPrefs.GetInt("SeasonIndex", 0);
        if (season == 0)
        {
            loadSummer();
        }
        else if (season == 1)
        {
            loadWinter();
        }
        else if (season == 2)
        {
            loadAutumn();
        }

        // Any non-zero WeatherIndex counts as bad weather. The sun turns mid-grey, and winter
        // (season 1) gets snow while every other season, including an unmatched index, gets rain.
        if (PlayerPrefs.GetInt("WeatherIndex", 0) != 0)
        {
            sun.GetComponent<Light>().color = new Color(0.5f, 0.5f, 0.5f);
            if (season == 1)
            {
                snow.SetActive(true);
            }
            else
            {
                rain.SetActive(true);
            }
        }

        if (SimulatorSettings.ShowFps)
        {
            fpsCounter.SetActive(true);
        }

        // DroneIndex indexes the drones array directly, and the new drone is created as a child of
        // droneSpawnPoint and placed relative to it.
        GameObject drone = Instantiate(drones[PlayerPrefs.GetInt("DroneIndex", 0)], droneSpawnPoint);
        // MissionID 0 means no mission, and IDs 1 to 3 map to missionManagers[ID - 1]. That
        // manager's MissionLand, MissionOneScan or MissionInspection component gets the drone
        // before the manager object is activated, so its Start and Update already see the drone.
        if (PlayerPrefs.GetInt("MissionID", 0) != 0)
        {
            switch (PlayerPrefs.GetInt("MissionID", 0) - 1)
            {
                case 0:
                    missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 1].GetComponent<MissionLand>().drone = drone;
                    break;
                case 1:
                    missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 1].GetComponent<MissionOneScan>().drone = drone;
                    break;
                case 2:
                    missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 1].GetComponent<MissionInspection>().drone = drone;
                    break;
            }
            missionText.SetActive(true);
            missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 1].SetActive(true);
        }
        // -1 lets Unity use the platform's default frame rate instead of a fixed cap.
        Application.targetFrameRate = -1;
    }

    /// <summary>
    /// Each season loader reads its array at indexes 0 to 3 for grass, ballast, bark and branches,
    /// so each array needs at least four textures.
    /// </summary>
    public void loadWinter()
    {
        grassMaterial.SetTexture("_MainTex", winter[0]);
        ballastMaterial.SetTexture("_MainTex", winter[1]);
        treeBarkMaterial.SetTexture("_MainTex", winter[2]);
        treeBranch.SetTexture("_MainTex", winter[3]);
    }

    public void loadSummer()
    {
        grassMaterial.SetTexture("_MainTex", summer[0]);
        ballastMaterial.SetTexture("_MainTex", summer[1]);
        treeBarkMaterial.SetTexture("_MainTex", summer[2]);
        treeBranch.SetTexture("_MainTex", summer[3]);
    }

    public void loadAutumn()
    {
        grassMaterial.SetTexture("_MainTex", autumn[0]);
        ballastMaterial.SetTexture("_MainTex", autumn[1]);
        treeBarkMaterial.SetTexture("_MainTex", autumn[2]);
        treeBranch.SetTexture("_MainTex", autumn[3]);
    }
}
