/*
 * Runs a four-step cable inspection mission for a drone with a DroneControllerStrekoza: climb,
 * land on the highlighted cable, inspect it, then return to the pad. Each frame, Update tests the
 * current step's condition. When it holds, Update increments missionStep and calls updateText,
 * which shows the next instruction or, at step 4, freezes time and fills in the results screen.
 * Experience comes from step rewards, a one-time takeoff bonus and landing points drained from the
 * cable detector.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionOneScan : MonoBehaviour
{
    [SerializeField] public GameObject cableMarker;
    [SerializeField] public GameObject endMissionMenu;
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject notification;
    /// <summary>
    /// language 0 selects Russian text and any other value selects English. missionStep runs from 0
    /// to 4, and step 4 is the finished state with no Update case.
    /// </summary>
    [SerializeField] private int missionStep = 0, language = 0, experience = 0;
    [SerializeField] private Text missionText;
    [SerializeField] private Text timeText;
    [SerializeField] private Text expText;
    [SerializeField] private Text gradeText;
    [SerializeField] private bool takeoff = false;
    private float landTime;
    private float startTime;
    private void Start()
    {
        // timeScale is reset here because the final step of updateText sets it to 0.
        Time.timeScale = 1f;
        startTime = Time.time;
        language = PlayerPrefs.GetInt("language", language);
        cableMarker.SetActive(true);
        updateText();

    }

    private void Update()
    {
        switch (missionStep)
        {
            case 0:
                // Height is measured from the controller's startHeight, so this needs more than 11
                // m of climb, not 11 m absolute.
                if(drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight > 11f)
                {
                    missionStep += 1;
                    updateText();
                }
                break;
            
            case 1:
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().droneOnCable)
                {
                    missionStep += 1;
                    updateText();
                }
                break;
                
            case 2:
                // The counter must land exactly on 100. Resetting it to 0 afterwards stops the
                // reward from firing again on the next frame.
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable == 100)
                {
                    missionStep += 1;
                    updateText();
                    drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable = 0;
                    SimulatorAudio.Play(SimulatorAudio.Sound.Progress);
                    experience += 400;
                    notification.GetComponent<Text>().text = "Проверка кабеля\n+400exp";
                    notification.SetActive(true);
                }
                break;
            
            case 3:
                // The pad point takes the drone's own y, so the distance is horizontal only. The
                // drone must be within 0.3 of (-77.397, 9.466) in x and z, below -0.7 in height
                // and disarmed.
                if (Vector3.Distance(drone.transform.position, new Vector3(-77.397f, drone.transform.position.y, 9.466f)) < 0.3f & 
                    drone.transform.position.y < -0.7f &
                    drone.GetComponent<DroneControllerStrekoza>().isArm == false)
                {
                    // landTime stays 0 until the first frame that meets the landing condition, and
                    // then holds that moment until the condition fails. The step ends one second
                    // later.
                    if (landTime == 0)
                    {
                        landTime = Time.time;
                    }

                    if (Time.time - landTime >= 1f)
                    {
                        missionStep += 1;
                        updateText();
                    }
                }
                else { landTime = 0; }
                break;
        }
        
        
        // Rising above -0.7, the same height the landing check uses, counts as takeoff. The flag
        // limits the 50 exp bonus to one award per mission.
        if(takeoff == false & drone.transform.position.y > -0.7)
        {
            experience += 50;
            notification.GetComponent<Text>().text = "Взлёт\n+50exp";
            notification.SetActive(true);
            takeoff = true;
        }

        // Landing points left by the cable detector are added to the total and then zeroed, so
        // each amount counts once.
        if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp != 0)
        {
            experience += drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp;
            drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp = 0;
        }
    }

    /// <summary>
    /// Activates the first 100 children of cableMarker, so the marker must have at least 100
    /// children or GetChild throws.
    /// </summary>
    void showCableMarkers()
    {
        for (int i = 0; i < 100; i++)
        {
            cableMarker.transform.GetChild(i).gameObject.SetActive(true);
        }
    }
    private void updateText() {
        
        switch (missionStep) {
            case 0:
                if(language == 0)
                    missionText.text = "Запустите моторы и поднимитесь выше 11 метров.";
                else
                    missionText.text = "Turn on the engines and fly to a height of over 11 meters";
                break;
            case 1:
                if(language == 0) 
                    missionText.text = "Найдите выделенный провод. Сядьте на него рядом с отмеченным участком.";
                else
                    missionText.text = "Pay attention to the dedicated cable, you need to land on it, but not on the highlighted part";
                break;
            case 2:
                if(language == 0)
                    missionText.text = "Остановите моторы и клавишами ↑ и ↓ пройдите вдоль всего отмеченного участка провода.";
                else
                    missionText.text = "Great! Now disconnect the screws and use the ↑ and ↓ keys to check the entire selected part of the cable";
                break;
            case 3:
                if(language == 0)
                    missionText.text = "Задание выполнено. Запустите моторы, аккуратно взлетите с провода и посадите дрон на площадку.";
                else
                    missionText.text = "Job done! Now let's return the drone to the launch pad. Start the propellers, carefully take off from the cable and land the drone on the launch pad";
                break;
            case 4:
                // Freezing time stops the mission clock, and freeing the cursor lets the player
                // use the results menu.
                Time.timeScale = 0f;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                
                // Elapsed time splits into minutes, seconds and milliseconds. For example,
                // 125.4567 s gives min 2, sec 5 and msec 456, shown as 2:05.456 because seconds
                // below 10 get a leading zero.
                int min = (int)Mathf.Floor((Time.time - startTime) / 60);
                int sec = (int)Mathf.Floor(Time.time - startTime - min*60);
                int msec = (int)Mathf.Floor((Time.time - startTime - min * 60 - sec) * 1000f);
                if (language == 0) {
                    if (sec >= 10)
                        timeText.text = "Затрачено: " + min + ":" + sec + "." + msec.ToString("000") + " c";
                    else
                        timeText.text = "Затрачено: " + min + ":0" + sec + "." + msec.ToString("000") + " c";
                    expText.text = "Набрано: " + experience + "exp";
                    // The grade text is the same whatever the time or experience.
                    gradeText.text = "Оценка: 10/10";
                }
                else {
                    if (sec >= 10)
                        timeText.text = "Time: " + min + ":" + sec + "." + msec.ToString("000") + " s";
                    else
                        timeText.text = "Time: " + min + ":0" + sec + "." + msec.ToString("000") + " s";
                    expText.text = "Dialed: " + experience + "exp";
                    gradeText.text = "Grade: 10/10";
                }
                SimulatorAudio.ShowMissionResults(endMissionMenu);
                break;
        }
    }
}
