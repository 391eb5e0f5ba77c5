/*
 * Runs the basic takeoff-and-landing mission as a ten-step counter. Update checks only the current
 * step's condition on the drone's DroneControllerStrekoza and transform, and each advance calls
 * updateText to show the matching instruction. Steps never go back, and a condition met early does
 * not count until its step is reached. The last step pauses time and fills in the results screen
 * with the elapsed time and a fixed experience total.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionLand : MonoBehaviour
{
    /// <summary>
    /// Steps 0 to 8 are checks and step 9 shows results. updateText must follow each increment so
    /// the text matches the step.
    /// </summary>
    [SerializeField] private int missionStep = 0;
    [SerializeField] private int language = 0; // 0 - russian, else - english
    [SerializeField] private Text missionText;
    [SerializeField] private Text timeText;
    [SerializeField] private Text expText;
    [SerializeField] private Text gradeText;
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject endMissionMenu;
    /// <summary>
    /// Time of the first disarmed frame in step 8, or 0 before that frame.
    /// </summary>
    private float landTime = 0;
    private float startTime;

    void Start()
    {
        // Step 9 sets timeScale to 0, so a new run restores it here before taking its start time.
        Time.timeScale = 1;
        startTime = Time.time;
        language = PlayerPrefs.GetInt("language", language);
        updateText();
    }

    /// <summary>
    /// Each frame tests only the current step, so at most one step advances per frame.
    /// </summary>
    void Update()
    {
        switch (missionStep)
        {
            case 0:
                // Throttle must lie strictly between 55 and 65; step 3 reuses the same band.
                if (drone.GetComponent<DroneControllerStrekoza>().throttle < 65f & drone.GetComponent<DroneControllerStrekoza>().throttle > 55f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 1:
                // The step ends on the first frame isArm is true.
                if (drone.GetComponent<DroneControllerStrekoza>().isArm)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 2:
                // Height is measured from startHeight, so the drone must climb more than 2 m from
                // wherever it began.
                if (drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight > 2f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 3:
                // Besides the throttle band, the drone must be within 0.3 m of its targetHeight,
                // above or below.
                if (drone.GetComponent<DroneControllerStrekoza>().throttle < 65f & drone.GetComponent<DroneControllerStrekoza>().throttle > 55f &
                    Mathf.Abs(drone.GetComponent<DroneControllerStrekoza>().targetHeight - drone.transform.position.y) < 0.3f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 4:
                // Needs x below -79 and pitch exactly 0 on the same frame, so the drone must have
                // moved and have its pitch back at zero.
                if (drone.transform.position.x < -79f & drone.GetComponent<DroneControllerStrekoza>().pitch == 0)
                {
                    missionStep++;
                    updateText();
                }
                break;


            case 5:
                // Waits for camera 2 to be the active camera; any switch that lands on 2 completes
                // the step.
                if (drone.GetComponent<DroneControllerStrekoza>().activeCamera == 2)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 6:
                // The target copies the drone's y, so only horizontal distance to the fixed x,z
                // point counts, within 0.3 m.
                if (Vector3.Distance(drone.transform.position, new Vector3(-77.397f, drone.transform.position.y, 9.466f)) < 0.3f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 7:
                // Same horizontal check as step 6, plus a height below -0.7 to count as down.
                if (Vector3.Distance(drone.transform.position, new Vector3(-77.397f, drone.transform.position.y, 9.466f)) < 0.3f & drone.transform.position.y < -0.7f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 8:
                // landTime is set on the first disarmed frame and is never cleared here. The step
                // therefore ends on the first disarmed frame at least 1 s after that, even if the
                // motors were re-armed in between.
                if (drone.GetComponent<DroneControllerStrekoza>().isArm == false)
                {
                    if (landTime == 0)
                    {
                        landTime = Time.time;
                    }
                    if (Time.time - landTime >= 1)
                    {
                        missionStep++;
                        updateText();
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Writes the instruction for the current missionStep, in Russian when language is 0 and
    /// otherwise in English. Steps 0 to 8 only change missionText; step 9 ends the mission.
    /// </summary>
    private void updateText()
    {
        switch (missionStep)
        {
            case 0:
                if (language == 0)
                {
                    missionText.text = "Перед взлетом установите все стики в центральное положение, чтобы избежать проблем при взлете";
                }
                else
                {
                    missionText.text = "Before takeoff, set all sticks to the center position to avoid problems during takeoff";
                }
                break;

            case 1:
                if (language == 0)
                {
                    missionText.text = "Для запуска моторов потяните левый стик в правый нижний угол и удерживайте его 3 секунды";
                }
                else
                {
                    missionText.text = "To start the motors, pull the left stick to the lower right corner and hold it for 3 seconds";
                }
                break;

            case 2:
                if (language == 0)
                {
                    missionText.text = "Плавно поднимите стик тяги примерно на четверть от середины и удерживайте его, пока дрон не наберет высоту более 2 метров";
                }
                else
                {
                    missionText.text = "Smoothly raise the thrust stick about a quarter from the middle and hold it until the aircraft reaches an altitude of more than 2 meters";
                }
                break;

            case 3:
                if (language == 0)
                {
                    missionText.text = "Верните стик тяги в центральное положение и дождитесь когда дрон стабилизируется";
                }
                else
                {
                    missionText.text = "Return the thrust stick to the center position and wait for the drone to stabilize";
                }
                break;

            case 4:
                if (language == 0)
                {
                    missionText.text = "Немного отклоните стик тангажа вверх и удерживайте его, чтобы дрон двигался вперед. Пролетите несколько метров и верните стик в центральное положение";
                }
                else
                {
                    missionText.text = "Move the pitch stick up slightly and hold it down to move the aircraft forward. Fly a few meters and return the stick to the center position";
                }
                break;

            case 5:
                if (language == 0)
                {
                    missionText.text = "Отлично! Давайте перейдем к посадке. Чтобы сажать дрон было удобнее, вы можете переключиться на вид от третьего лица, для этого нажмите несколько раз клавишу «V»";
                }
                else
                {
                    missionText.text = "Great! Let's move on to the landing. To make landing the drone more convenient, you can switch to third-person view by pressing the «V» key several times";
                }
                break;

            case 6:
                if (language == 0)
                {
                    missionText.text = "Подлетите и стабилизируйте дрон над посадочной площадкой";
                }
                else
                {
                    missionText.text = "Fly and stabilize the drone over the landing pad";
                }
                break;

            case 7:
                if (language == 0)
                {
                    missionText.text = "Теперь перейдем к снижению. Плавно опускайте стик тяги вниз, дрон начнет снижатся. В процессе снижения не забывайте удерживать дрон над посадочной площадкой";
                }
                else
                {
                    missionText.text = "Now let's move on to the decline. Smoothly lower the thrust stick down and the drone will begin to descend. Remember to keep the drone above the landing pad while descending";
                }
                break;

            case 8:
                if (language == 0)
                {
                    missionText.text = "Отлично! Теперь отключите моторы, снова нажав клавишу «T»";
                }
                else
                {
                    missionText.text = "Great! Now turn off the motors by pressing the «T» key again";
                }
                break;

            case 9:
                // Pausing with timeScale 0 and freeing the cursor leave the results menu usable
                // while the flight is stopped.
                Time.timeScale = 0f;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                // For example, 125.25 s elapsed gives mins 2, secs 5 and mlsecs 250, shown as
                // 2:05.250 because seconds below 10 get a leading 0.
                var mins = (int)Mathf.Floor((Time.time - startTime) / 60);
                var secs = (int)Mathf.Floor(Time.time - startTime - mins * 60);
                var mlsecs = (int)Mathf.Floor((Time.time - startTime - mins * 60 - secs) * 1000);

                if (language == 0)
                {
                    if (secs >= 10)
                    {
                        timeText.text = "Затрачено: " + mins.ToString() + ":" + secs.ToString() + "." + mlsecs.ToString("000") + " c";
                    }
                    else
                    {
                        timeText.text = "Затрачено: " + mins.ToString() + ":0" + secs.ToString() + "." + mlsecs.ToString("000") + " c";
                    }
                    
                    // The experience and grade shown are fixed text, not counted during the run.
                    expText.text = "Набрано: 800exp";
                    gradeText.text = "Оценка: 10/10";
                }
                else
                {
                    if (secs >= 10)
                    {
                        timeText.text = "Time: " + mins.ToString() + ":" + secs.ToString() + "." + mlsecs.ToString("000") + " s";
                    }
                    else
                    {
                        timeText.text = "Time: " + mins.ToString() + ":0" + secs.ToString() + "." + mlsecs.ToString("000") + " s";
                    }
                    
                    expText.text = "Dialed: 800exp";
                    gradeText.text = "Grade: 10/10";
                }
                SimulatorAudio.ShowMissionResults(endMissionMenu);
                break;
        }
    }
}
