/*
 * Sets up the power-line location from saved player preferences. It retextures the shared season
 * materials, turns on weather effects, spawns the chosen drone and hands it to the selected
 * mission manager. In winter it also runs a per-frame ice pass keyed to the z position of the
 * first enabled camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadLocationVL : MonoBehaviour
{
    [SerializeField] private Material[] seasonMaterials;
    [SerializeField] private Texture[] summer, winter, autumn;
    
    [SerializeField] private GameObject fpsCounter;
    [SerializeField] private GameObject missionText;
    [SerializeField] private GameObject iceManager;
    [SerializeField] private GameObject sun, rain, snow;
    [SerializeField] private GameObject[] drones;
    [SerializeField] private GameObject[] missionManagers;
    [SerializeField] private Transform droneSpawnPoint;
    
    private int seasonIndex, missionID;

    [SerializeField] private Material cable, ice;
    [SerializeField] private GameObject[] cables, ices;
    [SerializeField] private bool enableIce = false;
    /// <summary>
    /// Six descending z boundaries define five bands, where band i covers iceZone[i+1] &lt;= z &lt;
    /// iceZone[i]. For example, z = -150 falls in band 1, between -100 and -200.
    /// </summary>
    float[] iceZone = {20f, -100, -200, -300, -400, -520}; 
    void Start()
    {
         
        //Сезон: 0 - лето, 1 - зима, 2 - осень
        seasonIndex = PlayerPrefs.GetInt("SeasonIndex", 0);
        if (seasonIndex == 0)
        {
            loadSummer();
        }
        else if(seasonIndex == 1)
        {
            loadWinter();
            iceManager.SetActive(true);
            enableIce = true;
        }
        else if (seasonIndex == 2)
        {
            loadAutumn();
        }
        
        // Погода: 0 - ясно, 1 - осадки
        if(PlayerPrefs.GetInt("WeatherIndex", 0) != 0)
        {
            // Any nonzero weather index dims the sun to mid-grey. Winter then gets snow, and every
            // other season gets rain.
            sun.GetComponent<Light>().color = new Color(0.5f, 0.5f, 0.5f);
            if (seasonIndex == 1)
            {
                snow.SetActive(true);
            }
            else
            {
                rain.SetActive(true);
            }
        }

        //ID миссии. Нужно для загрузки менеджера
        missionID = PlayerPrefs.GetInt("MissionID", 0);

        if (SimulatorSettings.ShowFps)
        {
            fpsCounter.SetActive(true);
        }

        // GetInt has no fallback argument here, so an unsaved key yields 0, the first prefab. The
        // drone is spawned as a child of the spawn point.
        GameObject drone = Instantiate(drones[PlayerPrefs.GetInt("DroneIndex")], droneSpawnPoint);
        
        if ((missionID != 0))
        {
            // Mission IDs are offset by 4 into missionManagers. ID 4 gives slot 0, whose
            // MissionVLdeicing receives the drone, and ID 5 gives slot 1, whose
            // MissionVLinspecting receives it.
            switch (PlayerPrefs.GetInt("MissionID",0) - 4)
            {
                case 0:
                    missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 4].
                        GetComponent<MissionVLdeicing>().drone = drone;
                    break;
                case 1:
                    missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 4].
                        GetComponent<MissionVLinspecting>().drone = drone;
                    break;
            }

            missionText.SetActive(true);
            missionManagers[PlayerPrefs.GetInt("MissionID", 0) - 4].SetActive(true);
        }
        
        // A value of -1 returns frame pacing to the platform default.
        Application.targetFrameRate = -1;
    }

    private void Update()
    {
        if(enableIce)
        {
            IceUpdate();
        }
    }

    public void loadWinter()
    {
        // Material i takes texture i from the season array, so each season array must be at least
        // as long as seasonMaterials.
        for (int i = 0; i < seasonMaterials.Length; i++)
        {
            seasonMaterials[i].SetTexture("_MainTex", winter[i]);
        }
    }

    public void loadSummer()
    {
        for (int i = 0; i < seasonMaterials.Length; i++)
        {
            seasonMaterials[i].SetTexture("_MainTex", summer[i]);
        }
    }

    public void loadAutumn()
    {
        for (int i = 0; i < seasonMaterials.Length; i++)
        {
            seasonMaterials[i].SetTexture("_MainTex", autumn[i]);
        }
    }

    void IceUpdate()
    {
        Camera[] shown = Camera.allCameras;
        if (shown.Length > 0)
        {
            for (int i = 0; i < 5; i++)
            {
                // The bands don't overlap, so at most one matches. A camera z at or above 20, or
                // below -520, matches none and leaves the cables unchanged.
                if (shown[0].transform.position.z < iceZone[i] & shown[0].transform.position.z >= iceZone[i + 1])
                {
                    cables[i].GetComponent<MeshRenderer>().material = cable;
                    ices[i].SetActive(true);
                    
                    for (int j = 0; j < 5; j++)
                    {
                        // Every other cable not already using the ice material switches to it and
                        // has its ice object hidden. Only the camera's band keeps the cable
                        // material and shows its ice object.
                        if(cables[j].GetComponent<MeshRenderer>().sharedMaterial != ice & j != i)
                        {
                            cables[j].GetComponent<MeshRenderer>().material = ice;
                            ices[j].SetActive(false);
                        }
                    }
                }
            }
        }
    }
}
