/*
 * Runs the first tutorial mission as a sixteen-step counter whose progress survives a restart:
 * updateText saves missionStep under the PlayerPrefs key chekpoint each time it runs, and Start
 * reads it back. Update advances text-only steps on the Return key and the rest on the drone's
 * stick values, arming, height, speed or a collected-checkpoint count. Most advances call
 * updateText, which swaps the instruction and the pointer objects that mark the stick being
 * taught. The final step clears the saved checkpoint, pauses time and shows the results screen
 * with the elapsed time.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionStartGuide : MonoBehaviour
{
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject endMissionMenu;
    [SerializeField] public GameObject notification;
    [SerializeField] public GameObject nextText;
    [SerializeField] private int missionStep = 0;
    [SerializeField] private int language = 0; // 0 - russian, else - english
    [SerializeField] private int experience = 0;
    [SerializeField] private int inspectedCableCount = 0;
    [SerializeField] private Text missionText;
    [SerializeField] private Text timeText;
    [SerializeField] private bool takeoff = false;
    private float landTime = 0;
    private float startTime;
    /// <summary>
    /// Time the current timed step began. It is set on leaving step 0 for step 2's 4 s wait and on
    /// leaving step 11 for step 13's 5 s wait. It starts at 0, so after a resume those waits count
    /// from time 0.
    /// </summary>
    private float missionStepTime;
    [SerializeField] private GameObject pointer1;
    [SerializeField] private GameObject pointer2;
    [SerializeField] private GameObject pointerstick;
    [SerializeField] private GameObject pointerarrow;
    [SerializeField] private GameObject pointerupcircle;
    [SerializeField] private GameObject pointermiddlecircle;
    /// <summary>
    /// Step 12 ends when this reaches exactly 3.
    /// </summary>
    public byte collectedCheckpoints = 0;

    void Start()
    {
        // Camera 0 is turned off and camera 2 is made the active camera, so the guide starts in
        // camera 2's view.
        drone.GetComponent<DroneControllerStrekoza>().cameras[0].SetActive(false);
        drone.GetComponent<DroneControllerStrekoza>().activeCamera = 2;
        drone.GetComponent<DroneControllerStrekoza>().cameras[2].SetActive(true);
        Time.timeScale = 1;
        startTime = Time.time;
        language = PlayerPrefs.GetInt("language", language);
        // Resumes at the saved step, or at step 0 when nothing is saved.
        missionStep = PlayerPrefs.GetInt("chekpoint", 0);
        updateText();
    }


    /// <summary>
    /// Each frame tests only the current step's condition, so a condition met ahead of time does
    /// nothing until its step.
    /// </summary>
    void Update()
    {
        switch (missionStep)
        {
            case 0:
                // Text-only steps (0, 3, 4, 9, 10, 11) advance on the frame Return is pressed.
                // GetKeyDown is true for one frame per press, so one press moves only one step.
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                    missionStepTime = Time.time;
                }
                break;

            case 1:
                if (drone.GetComponent<DroneControllerStrekoza>().yaw > 0.2f | drone.GetComponent<DroneControllerStrekoza>().yaw < -0.2f)
                {
                    missionStep++;
                }
                break;

            case 2:
                // Needs yaw back within ±0.1 and more than 4 s since Return was pressed in step 0.
                // For example, pressing Return at 10 s and centring at 12 s still waits until
                // after 14 s.
                if (drone.GetComponent<DroneControllerStrekoza>().yaw < 0.1f &
                    drone.GetComponent<DroneControllerStrekoza>().yaw > -0.1f &
                    Time.time - missionStepTime > 4f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 3:
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 4:
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 5:
                // Yaw and roll must both be within ±0.1 and throttle strictly between 55 and 65 on
                // the same frame.
                if (drone.GetComponent<DroneControllerStrekoza>().yaw < 0.1f &
                    drone.GetComponent<DroneControllerStrekoza>().yaw > -0.1f &
                    (drone.GetComponent<DroneControllerStrekoza>().throttle < 65f & drone.GetComponent<DroneControllerStrekoza>().throttle > 55f) &
                    (drone.GetComponent<DroneControllerStrekoza>().roll < 0.1f & drone.GetComponent<DroneControllerStrekoza>().roll > -0.1f))
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 6:
                // The step ends on the first frame isArm is true.
                if (drone.GetComponent<DroneControllerStrekoza>().isArm)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 7:
                // The drone must be more than 2 m above startHeight, measured from where it began.
                if (drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight > 2f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 8:
                // Only the upper bound is checked here, so any throttle below 65 ends the step.
                if (drone.GetComponent<DroneControllerStrekoza>().throttle < 65f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 9:
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 10:
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 11:
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    missionStep++;
                    updateText();
                    missionStepTime = Time.time;
                }
                break;

            case 12:
                if (collectedCheckpoints == 3)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 13:
                // Needs speed under 0.4 and more than 5 s since step 12 began, so time spent
                // collecting stars counts toward the wait.
                if (drone.GetComponent<DroneControllerStrekoza>().speed < 0.4f & Time.time - missionStepTime > 5f)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 14:
                if (drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight < 0.1f)
                {
                    // landTime is set on the first frame within 0.1 m of startHeight and cleared
                    // when the drone rises above it, so the step ends after 1 s spent that low.
                    if (landTime == 0)
                    {
                        landTime = Time.time;
                    }
                    if (Time.time - landTime >= 1f)
                    {
                        missionStep++;
                        updateText();
                    }
                }
                else { landTime = 0; }
                break;
        }
    }

    /// <summary>
    /// Writes the instruction for the step just entered, in Russian when language is 0 and
    /// otherwise in English, and toggles the hint objects for that step.
    /// </summary>
    private void updateText()
    {
        // Saving before the switch stores the step being entered; step 15 then overwrites it with
        // 0.
        PlayerPrefs.SetInt("chekpoint", missionStep);
        switch (missionStep)
        {
            case 0:
                // In a straight run nextText is visible on exactly the steps that wait for Return
                // (0, 3, 4, 9, 10, 11). A resumed step that does not set it keeps the object's
                // initial state.
                nextText.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Добро пожаловать в симулятор «Канатоход»! В этой миссии вы освоите основы управления дроном.";
                }
                else
                {
                    missionText.text = "Welcome to the BrideFen simulator. In this mission you will learn the basics of drone control";
                }
                break;

            case 1:
                nextText.SetActive(false);
                // Each pointer is switched on by one step and off by a later one: pointerstick
                // from 1 to 3, pointer1 from 3 to 4, pointer2 from 4 to 5, pointerarrow from 6 to
                // 7, pointerupcircle from 7 to 8 and pointermiddlecircle from 8 to 9.
                pointerstick.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Проверьте пульт: подвигайте стики и убедитесь, что точки на схемах внизу движутся вслед за ними.";
                }
                else
                {
                    missionText.text = "First, make sure the remote is working, move the sticks." +
                                        "The movement of the remote sticks should correspond to the movement of the dots on the panels below";
                }
                break;

            case 2:
                // Step 2 sets nothing; in a normal run updateText is never called with this step.
                break;

            case 3:
                nextText.SetActive(true);
                pointerstick.SetActive(false);
                pointer1.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Левый стик по вертикали управляет тягой (Throttle), а по горизонтали — рысканием (Yaw).";
                }
                else
                {
                    missionText.text = "The left stick's vertical axis is the Throttle axis. The left stick's horizontal axis is the Yaw axisr";
                }
                break;

            case 4:
                pointer1.SetActive(false);
                pointer2.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Правый стик по вертикали управляет тангажом (Pitch), а по горизонтали — креном (Roll).";
                }
                else
                {
                    missionText.text = "The vertical axis of the right stick is the Pitch axis. The horizontal axis of the right stick is the Roll axis";
                }
                break;

            case 5:
                nextText.SetActive(false);
                pointer2.SetActive(false);
                if (language == 0)
                {
                    missionText.text = "Перед взлётом установите оба стика в центральное положение.";
                }
                else
                {
                    missionText.text = "Before takeoff, set all sticks to the center position";
                }
                break;

            case 6:
                pointerarrow.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Чтобы запустить моторы (Arming), переведите левый стик в правый нижний угол.";
                }
                else
                {
                    missionText.text = "To launch the propellers (Arming), pull the left stick to the lower right corner";
                }
                break;

            case 7:
                pointerarrow.SetActive(false);
                pointerupcircle.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Для взлёта и набора высоты поднимите левый стик выше середины.";
                }
                else
                {
                    missionText.text = "Now, to get off the ground and start gaining altitude, move the left stick above the middle";
                }
                break;

            case 8:
                pointerupcircle.SetActive(false);
                pointermiddlecircle.SetActive(true);
                if (language == 0)
                {
                    missionText.text = "Чтобы остановить набор высоты, верните левый стик в центр.";
                }
                else
                {
                    missionText.text = "To stop the climb, return the throttle stick to the middle";
                }
                break;

            case 9:
                nextText.SetActive(true);
                pointermiddlecircle.SetActive(false);
                if (language == 0)
                {
                    missionText.text = "Правым стиком можно перемещать дрон: крен наклоняет его влево и вправо, тангаж — вперёд и назад.";
                }
                else
                {
                    missionText.text = "Now, using the right stick, you can move the drone. Roll axis for tilting left and right, Pitch axis for tilting forward and backward";
                }
                break;

            case 10:
                if (language == 0)
                {
                    missionText.text = "Двигайте левый стик вправо и влево, чтобы поворачивать дрон вокруг вертикальной оси.";
                }
                else
                {
                    missionText.text = "By moving the left stick to the right and left, you can rotate the drone around its axisr";
                }
                break;

            case 11:
                if (language == 0)
                {
                    missionText.text = "Опустите левый стик ниже середины, чтобы снизиться. Поднимите его выше середины, чтобы набрать высоту.";
                }
                else
                {
                    missionText.text = "If you push the left stick below the middle, the drone will start " +
                                        "to descend. If you push the stick above the middle, the drone will start to ascend";
                }
                break;

            case 12:
                nextText.SetActive(false);
                if (language == 0)
                {
                    missionText.text = "Облетите ангар и соберите все звёзды.";
                }
                else
                {
                    missionText.text = "Try to fly around the hangar and collect all the stars";
                }
                break;

            case 13:
                if (language == 0)
                {
                    missionText.text = "Перед посадкой уменьшите горизонтальную скорость и стабилизируйте дрон.";
                }
                else
                {
                    missionText.text = "To land the drone, stabilize it in space by reducing its horizontal speed";
                }
                break;

            case 14:
                if (language == 0)
                {
                    missionText.text = "Чтобы посадить дрон, опустите левый стик.";
                }
                else
                {
                    missionText.text = "Now to land the drone pull the throttle stick down";
                }
                break;


            case 15:
                // Resetting the saved step to 0 lets the next launch start the guide from the
                // beginning.
                PlayerPrefs.SetInt("chekpoint", 0);
                // Pausing with timeScale 0 and unlocking the cursor make the results menu usable.
                Time.timeScale = 0f;
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                // startTime is taken in Start, so after a resume the time shown covers only this
                // session. For example, 45.125 s gives 0:45.125.
                var mins = (int)Mathf.Floor((Time.time - startTime) / 60);
                var secs = (int)Mathf.Floor(Time.time - startTime - mins * 60);
                var mlsecs = (int)Mathf.Floor((Time.time - startTime - mins * 60 - secs) * 1000);

                if (language == 0)
                {
                    // Seconds below 10 get a leading 0 so the display always reads m:ss.mmm.
                    if (secs >= 10)
                    {
                        timeText.text = "Затрачено: " + mins.ToString() + ":" + secs.ToString() + "." + mlsecs.ToString("000") + " c";
                    }
                    else
                    {
                        timeText.text = "Затрачено: " + mins.ToString() + ":0" + secs.ToString() + "." + mlsecs.ToString("000") + " c";
                    }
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
                }
                SimulatorAudio.ShowMissionResults(endMissionMenu);
                break;
        }
    }
}
