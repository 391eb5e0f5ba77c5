/*
 * Runs a three-step span inspection mission for a drone with a DroneControllerStrekoza: climb,
 * check six cable phases, then land on the pad. Each frame, Update evaluates the current step. On
 * success it increments missionStep and calls updateText, which changes the instruction or, at
 * step 3, halts time and shows the results. Experience builds up from each checked phase, a single
 * takeoff bonus and landing points taken from the cable detector.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MissionVLinspecting : MonoBehaviour
{
    [SerializeField] public GameObject endMissionMenu;
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject notification;
    /// <summary>
    /// missionStep goes from 0 to 3. Step 3 has no Update case, so step logic stops there, while
    /// the takeoff and landing-points checks keep running.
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
        // Restores timeScale to 1, since finishing the mission sets it to 0.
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
                // it.
                if(drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight > 14f)
                {
                    missionStep += 1;
                    updateText();
                }
                break;
            
            case 1:
                // The counter must read exactly 92 for a phase to count. It is reset to 0 right
                // after, so each pass adds one to inspectedCableCount.
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable == 92)
                {
                    inspectedCableCount += 1;
                    drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable = 0;
                    SimulatorAudio.Play(SimulatorAudio.Sound.Progress);
                    experience += 400;
                    notification.GetComponent<Text>().text = "Проверка кабеля\n+400exp";
                    notification.SetActive(true);
                    // The sixth checked phase moves the mission to the landing step in the same
                    // frame it is rewarded.
                    if (inspectedCableCount == 6)
                    {
                        missionStep += 1;
                        updateText();
                    }
                }
                break;
            
            case 2:
                // The drone's height is copied into the target point, so only x and z matter. The
                // drone must be within 0.3 of (-4.018, -7.132), below 0.5 and disarmed.
                if (Vector3.Distance(drone.transform.position, new Vector3(-4.018f, drone.transform.position.y, -7.132f)) < 0.3f & 
                    drone.transform.position.y < 0.5f &
                    drone.GetComponent<DroneControllerStrekoza>().isArm == false)
                {
                    // The first qualifying frame stores landTime, and a frame that does not
                    // qualify clears it. The step ends after one unbroken second.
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
        
        
        // Rising above 0.5 grants 50 exp once, and the takeoff flag blocks any repeat.
        if(takeoff == false & drone.transform.position.y > 0.5)
        {
            experience += 50;
            notification.GetComponent<Text>().text = "Взлет\n+50exp";
            notification.SetActive(true);
            takeoff = true;
        }

        
        // Points from a cable landing are added to the total and then cleared in the detector, so
        // they count once.
        if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp != 0)
        {
            experience += drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp;
            drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp = 0;
        }
    }

    private void updateText() {
        
        switch (missionStep) {
            case 0:
                // language 0 selects Russian text and any other value selects English.
                if(language == 0)
                    missionText.text = "Включите моторы и взлетите на высоту более 14 метров";
                else
                    missionText.text = "Turn on the engines and fly to a height of over 14 meters";
                break;
            case 1:
                if(language == 0) 
                    missionText.text = "Вам необходимо провести проверку всех фаз выделенного пролета";
                else
                    missionText.text = "You need to check all phases of the selected span";
                break;
            case 2:
                if(language == 0)
                    missionText.text = "Работа выполнена! Теперь давайте вернем дрон на стартовую площадку. Запустите винты, аккуратно взлетите с кабеля и посадите дрон на стартовую площадку";
                else
                    missionText.text = "Job done! Now let's return the drone to the launch pad. Start the propellers, carefully take off from the cable and land the drone on the launch pad";
                break;
            case 3:
                // Freezing time halts the mission, and releasing the cursor lets the player use
                // the results menu.
                Time.timeScale = 0f;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                
                
                // For example, 9.5 s elapsed gives min 0, sec 9 and msec 500, shown with a padded
                // second as 0:09.500.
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
                // The end menu opens only after all three result texts are set.
                SimulatorAudio.ShowMissionResults(endMissionMenu);
                break;
        }
    }
}
