/*
 * Runs a three-step de-icing mission for a drone with a DroneControllerPauk: climb, clear ice from
 * six cable spans, then land on the pad. Each frame, Update tests the current step. When it
 * passes, Update advances missionStep and calls updateText for the new instruction, and step 3
 * stops time and writes the results. Experience comes from each cleared span, a one-time takeoff
 * bonus and landing points read from the cable detector.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionVLdeicing : MonoBehaviour
{
    [SerializeField] public GameObject endMissionMenu;
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject notification;
    /// <summary>
    /// inspectedCableCount tallies the spans cleared in step 1, and the step ends when it reaches
    /// 6.
    /// </summary>
    [SerializeField] private int missionStep = 0, language = 0, experience = 0, inspectedCableCount = 0;
    [SerializeField] private Text missionText;
    [SerializeField] private Text timeText;
    [SerializeField] private Text expText;
    [SerializeField] private Text gradeText;
    [SerializeField] private bool takeoff = false;
    private float landTime;
    private float startTime;
    private void Start()
    {
        // Sets normal speed, since reaching step 3 leaves timeScale at 0.
        Time.timeScale = 1f;
        startTime = Time.time;
        language = PlayerPrefs.GetInt("language", language);
        updateText();

    }

    private void Update()
    {
        switch (missionStep)
        {
            case 0:
                // Climb is measured from startHeight, so the drone must get more than 14 m above
                // its starting height.
                if(drone.transform.position.y - drone.GetComponent<DroneControllerPauk>().startHeight > 14f)
                {
                    missionStep += 1;
                    updateText();
                }
                break;
            
            case 1:
                
                // A span counts when the detector's counter reads exactly 92. Zeroing the counter
                // right away lets the next span count from scratch and stops one span from
                // counting twice.
                if (drone.GetComponent<DroneControllerPauk>().cableDetector.GetComponent<CableTriggerController>().inspectedCable == 92)
                {
                    inspectedCableCount += 1;
                    drone.GetComponent<DroneControllerPauk>().cableDetector.GetComponent<CableTriggerController>().inspectedCable = 0;
                    SimulatorAudio.Play(SimulatorAudio.Sound.Progress);
                    experience += 400;
                    notification.GetComponent<Text>().text = "Провод очищен\n+400exp";
                    notification.SetActive(true);
                    // The span is tallied before this check, so the sixth span both earns its 400
                    // exp and moves the mission to the landing step.
                    if (inspectedCableCount == 6)
                    {
                        missionStep += 1;
                        updateText();
                    }
                }
                break;
            
            case 2:
                // The target copies the drone's height, which makes this a horizontal check. The
                // drone must be within 0.3 of (-4.018, -7.132), below 0.5 in height and with
                // motors disarmed.
                if (Vector3.Distance(drone.transform.position, new Vector3(-4.018f, drone.transform.position.y, -7.132f)) < 0.3f & 
                    drone.transform.position.y < 0.5f &
                    drone.GetComponent<DroneControllerPauk>().isArm == false)
                {
                    // landTime is set on the first qualifying frame and cleared when the drone no
                    // longer qualifies. The mission ends once a full second has passed since then.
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
        
        
        // Going above 0.5, the landing check's height limit, earns the takeoff bonus once.
        if(takeoff == false & drone.transform.position.y > 0.5)
        {
            experience += 50;
            notification.GetComponent<Text>().text = "Взлёт\n+50exp";
            notification.SetActive(true);
            takeoff = true;
        }

        // Landing experience moves from the detector into the total and is cleared in the
        // detector.
        if (drone.GetComponent<DroneControllerPauk>().cableDetector.GetComponent<CableTriggerController>().landExp != 0)
        {
            experience += drone.GetComponent<DroneControllerPauk>().cableDetector.GetComponent<CableTriggerController>().landExp;
            drone.GetComponent<DroneControllerPauk>().cableDetector.GetComponent<CableTriggerController>().landExp = 0;
        }
    }

    private void updateText() {
        
        switch (missionStep) {
            case 0:
                // language 0 shows Russian text and every other value shows English.
                if(language == 0)
                    missionText.text = "Запустите моторы и поднимитесь выше 14 метров.";
                else
                    missionText.text = "Turn on the engines and fly to a height of over 14 meters";
                break;
            case 1:
                if(language == 0) 
                    missionText.text = "Очистите ото льда все фазы выбранного пролёта.";
                else
                    missionText.text = "You need to clear all phases of the selected span from ice";
                break;
            case 2:
                if(language == 0)
                    missionText.text = "Задание выполнено. Запустите моторы, аккуратно взлетите с провода и посадите дрон на площадку.";
                else
                    missionText.text = "Job done! Now let's return the drone to the launch pad. Start the propellers, carefully take off from the cable and land the drone on the launch pad";
                break;
            case 3:
                // Time stops and the cursor is unlocked before the results menu is shown.
                Time.timeScale = 0f;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                
                // For example, 67.0803 s elapsed gives min 1, sec 7 and msec 80, printed as
                // 1:07.080.
                int min = (int)Mathf.Floor((Time.time - startTime) / 60);
                int sec = (int)Mathf.Floor(Time.time - startTime - min*60);
                int msec = (int)Mathf.Floor((Time.time - startTime - min * 60 - sec) * 1000f);
                if (language == 0) {
                    if (sec >= 10)
                        timeText.text = "Затрачено: " + min + ":" + sec + "." + msec.ToString("000") + " c";
                    else
                        timeText.text = "Затрачено: " + min + ":0" + sec + "." + msec.ToString("000") + " c";
                    expText.text = "Набрано: " + experience + "exp";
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
