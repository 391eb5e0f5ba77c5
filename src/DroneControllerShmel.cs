/*
 * Flies a quadcopter from calibrated stick axes, which Update reads each frame. Update also
 * handles the keys for reset, flight mode, disarm, camera and cable clamp, and refreshes the
 * height, speed and timer display. FixedUpdate runs one of two stabilisers only while the drone is
 * armed. Altitude hold (mode 0) tilts the body toward the stick angles. Position hold (mode 1)
 * also steers back to a locked ground point. Both feed the height error to the shared PID helper
 * to get an upward force. Each PID array keeps its integral and previous error between calls, so
 * every controlled quantity needs its own array. An active fire object marks a crash: it blocks
 * reset and arming, and after five seconds the scene reloads.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DroneControllerShmel : MonoBehaviour
{
    public float pitch = 0f;
    public float roll = 0f;
    public float yaw = 0f;
    public float throttle = 0f;

    public int maxHeight = 0;

    /// <summary>
    /// Index 0 holds world x and index 1 holds world z. targetPosition is the point position hold
    /// returns to. oldPosition is the x,z of the last speed sample.
    /// </summary>
    private float[] targetPosition = new float[2] { 0, 0 };
    private float[] oldPosition = new float[2] { 0, 0 };

    //0 - интеграл, 1 - P, 2 - I, 3 - D, 4 - предыдущее значение, 5 - текущее значение
    [SerializeField]
    private float[] heightPID = new float[6];

    /// <summary>
    /// xPID takes the marker's local y offset and produces the pitch target. yPID takes its local x
    /// offset and produces the roll target. Both use the same six-slot layout as heightPID.
    /// </summary>
    [SerializeField]
    private float[] xPID = new float[6];

    [SerializeField]
    private float[] yPID = new float[6];

    /// <summary>
    /// 0 is ALTHOLD and 1 is POSHOLD. The M key cycles between them, and any other value makes
    /// FixedUpdate apply no control.
    /// </summary>
    public int flightMode = 0;
    public int activeCamera = 0;

    public float targetHeight = 0f;
    public float startHeight = 0f;

    [SerializeField]
    private Vector3 droneRotation;

    /// <summary>
    /// The last lift command, clamped to 0..120. 0.7 of it is applied as force, and it also sets
    /// the engine volume.
    /// </summary>
    public float levelThrottle = 0;

    [SerializeField]
    private Vector3 startPosition;

    [SerializeField]
    public GameObject[] cameras;

    [SerializeField]
    public GameObject[] propellers;

    [SerializeField]
    public GameObject[] moduleParts;

    [SerializeField]
    public GameObject accelerometr;

    [SerializeField]
    public GameObject targetPointObject;

    [SerializeField]
    public GameObject fire;

    [SerializeField]
    public GameObject cableDetector;

    [SerializeField]
    public GameObject joysticLeft;

    [SerializeField]
    public GameObject joysticRight;

    [SerializeField]
    public GameObject emergencyHeight;

    [SerializeField]
    public GameObject blackScreen;

    [SerializeField]
    public GameObject notification;

    [SerializeField]
    public GameObject failedText;

    [SerializeField]
    private Text flightModeText;

    [SerializeField]
    private Text heightText;

    [SerializeField]
    private Text speedText;

    [SerializeField]
    private Text flightTime;

    private float targetRoll = 0;
    private float targetPitch = 0;
    public float speedCalculateTime = 0;
    public float startFlightTime = 0;

    public bool isArm = false; //Арм моторов (режим работы дрона)
    public bool freeze = false;
    public bool moduleIsActive;
    public float speed = 0;

    /// <summary>
    /// breakTime is the moment the fire was first seen active, and 0 until then. armTime is the
    /// start of the current arm or disarm stick hold, and 0 when no hold is running.
    /// </summary>
    private float breakTime = 0;
    private float armTime = 0;
    /// <summary>
    /// Counts position locks since the sticks were centred. 0 locks at once, 1 relocks once speed
    /// falls below 0.3, and 2 stops further updates until a stick moves.
    /// </summary>
    private byte lockPosition = 0;
    /// <summary>
    /// Read once in Start, so later settings changes do not reach the engine volume.
    /// </summary>
    private float effectsVolume, musicVolume;
    private DroneCameraSwitcher cameraSwitcher;

    void Start()
    {
        // GameObject.Find only returns active objects, so these must be active when the scene
        // starts. The next lines then hide the panel and the fail text.
        blackScreen = (GameObject.Find("Black Panel"));
        notification = GameObject.Find("Notification");
        failedText = GameObject.Find("Fail text");

        cameraSwitcher = new DroneCameraSwitcher(cameras);
        DroneSound.Attach(gameObject, () => isArm, fire);

        failedText.SetActive(false);
        blackScreen.SetActive(false);
        // The ceiling's y is truncated to an int. For example, a ceiling at 12.7 gives 12.
        maxHeight = (int)GameObject.Find("Ceiling").transform.position.y;
        targetHeight = transform.position.y - 0.01f;
        startHeight = transform.position.y;
        startPosition = transform.position;
        oldPosition[0] = transform.position.x;
        oldPosition[1] = transform.position.z;
        
        switch (flightMode)
        {
            case 0:
                flightModeText.text = "ALTHOLD";
                targetHeight = transform.position.y - 0.01f;
                break;
            case 1:
                flightModeText.text = "POSHOLD";
                targetHeight = transform.position.y - 0.01f;
                targetPosition[0] = transform.position.x;
                targetPosition[1] = transform.position.z;
                break;
        }

        effectsVolume = SimulatorSettings.Effects;
        musicVolume = SimulatorSettings.Music;

        // Lift is applied along local z, so this moves the centre of mass 0.2 units opposite the
        // thrust direction.
        GetComponent<Rigidbody>().centerOfMass = new Vector3(0f, 0f, -0.2f);
    }

    void FixedUpdate()
    {
        // The marker sits at the hold point but at the drone's own height, so only the horizontal
        // offset separates them. StabRotation reads that offset from the marker's local position.
        targetPointObject.transform.position = new Vector3(targetPosition[0], transform.position.y, targetPosition[1]);

        // Euler angles come back in 0..360, so a small negative tilt reads near 360. Both
        // controllers wrap these values before use.
        droneRotation = accelerometr.transform.rotation.eulerAngles;

        if (isArm)
        {
            switch (flightMode)
            {
                case 0:
                    LevelRotation();
                    break;
                case 1:
                    StabRotation();
                    break;
            }

            // The first two propellers turn -40° per physics step and the other two +40°. The
            // array needs at least four entries.
            for (int i = 0; i < 4; i++)
            {
                if (i < 2)
                    propellers[i].transform.Rotate(0f, 0f, -40f);
                else
                    propellers[i].transform.Rotate(0f, 0f, 40f);
            }
        }
    }

    void Update()
    {

        if (!freeze)
        {

            // An axis value of 0 gives 60, the centre of both controllers' dead bands. -0.5 gives
            // 0 and 0.5 gives 120.
            throttle = ( SimulatorSettings.Calibration.ReadAxis(0) + 0.5f) * 120;
            roll = SimulatorSettings.Calibration.ReadAxis(3);

            pitch = SimulatorSettings.Calibration.ReadAxis(2);

            yaw = SimulatorSettings.Calibration.ReadAxis(1);

            // throttle / 1.2 - 50 maps 0..120 onto -50..50, so 60 puts the indicator at centre.
            // Both axes are clamped to ±50.
            joysticLeft.transform.localPosition = new Vector3(Mathf.Clamp(yaw * 100, -50, 50), Mathf.Clamp(throttle / 1.2f - 50, -50, 50), 0);
            joysticRight.transform.localPosition = new Vector3(Mathf.Clamp(roll * 100, -50, 50), Mathf.Clamp(pitch * 100, -50, 50), 0);
        }

        // Restores the start pose and zeroes both velocities. Arm state and targetHeight are left
        // as they were.
        if (Input.GetKeyDown(KeyCode.R) & !fire.activeSelf)
        {
            transform.position = startPosition;
            transform.localEulerAngles = new Vector3(-90, 90, 0);
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }

        // Either mode takes the current height minus 0.01 as its target so the switch causes no
        // jump. POSHOLD also stores the current x,z as the hold point.
        if (Input.GetKeyDown(KeyCode.M))
        {
            flightMode++;
            if (flightMode == 2)
                flightMode = 0;

            switch (flightMode)
            {
                case 0:
                    flightModeText.text = "ALTHOLD";
                    targetHeight = transform.position.y - 0.01f;
                    break;
                case 1:
                    flightModeText.text = "POSHOLD";
                    targetPosition[0] = gameObject.transform.position.x;
                    targetPosition[1] = gameObject.transform.position.z;
                    targetHeight = transform.position.y - 0.01f;
                    break;
            }
        }

        // T can only disarm. Arming requires the stick gesture below.
        if (Input.GetKeyDown(KeyCode.T) & !fire.activeSelf)
        {
            if (isArm)
            {
                isArm = false;
                gameObject.GetComponent<AudioSource>().enabled = false;
            }
        }
        // Arm and disarm gesture: throttle under 10, yaw pushed past ±0.4, and the drone nearly
        // still (speed under 0.05). Holding yaw above 0.45 for 3 s while disarmed arms the drone.
        // Holding it negative for 3 s while armed disarms it. The first frame of a hold stores the
        // time. The switch happens on the first frame at least 3 s later, and any break in the
        // hold sets armTime back to 0.
        if (throttle < 10 & !fire.activeSelf)
        {
            if ((yaw > 0.4 | yaw < -0.4f) & GetComponent<Rigidbody>().velocity.magnitude < 0.05f)
            {
                if (yaw > 0.45f & !isArm)
                {
                    if (armTime == 0)
                        armTime = Time.time;
                    else if (Time.time - armTime >= 3f)
                    {
                        targetHeight = transform.position.y - 0.01f;
                        isArm = true;
                        // The flight timer starts only at the first arming and keeps running
                        // through later disarms.
                        if (startFlightTime == 0)
                            startFlightTime = Time.time;
                        gameObject.GetComponent<AudioSource>().enabled = true;
                        armTime = 0;
                    }
                }
                else if (yaw < -0.045f & isArm)
                {
                    if (armTime == 0)
                        armTime = Time.time;
                    else if (Time.time - armTime >= 3f)
                    {
                        isArm = false;
                        gameObject.GetComponent<AudioSource>().enabled = false;
                        armTime = 0f;
                    }
                }
                else
                    armTime = 0f;

                // Clears yaw so the physics steps before the next Update do not turn the drone
                // with the gesture stick.
                yaw = 0f;
            }
            else
                armTime = 0f;
        }
        else if (armTime != 0f)
        {
            armTime = 0f;
        }

        // Height above the start is shown with one truncated decimal. Negatives are handled
        // separately so the digits come from the magnitude: -0.35 gives "-0.3m".
        float height = transform.position.y - startHeight;
        if (height >= 0)
            heightText.text = Mathf.Floor(height).ToString() + "." + Mathf.Floor((height - Mathf.Floor(height)) * 10).ToString() + "m";
        else
        {
            height = -height;
            heightText.text = "-" + Mathf.Floor(height).ToString() + "." + Mathf.Floor((height - Mathf.Floor(height)) * 10).ToString() + "m";
        }

        cameraSwitcher.HandleInput(ref activeCamera);

        // Sampled when more than 0.2 s has passed. The horizontal distance is divided by a fixed
        // 0.2, not the real interval, so moving 0.5 gives 2.5 m/s.
        if (Time.time - speedCalculateTime > 0.2f)
        {
            speed = Mathf.Pow(Mathf.Pow(transform.position.x - oldPosition[0], 2) + Mathf.Pow(transform.position.z - oldPosition[1], 2), 0.5f) / 0.2f;
            oldPosition[0] = transform.position.x;
            oldPosition[1] = transform.position.z;
            speedText.text = Mathf.Floor(speed).ToString() + "." + Mathf.Floor((speed - Mathf.Floor(speed)) * 10).ToString() + "m/s";
            speedCalculateTime = Time.time;
        }

        if (startFlightTime != 0f)
            UpdateTimer(Time.time - startFlightTime);

        // The warning appears within 1 unit of maxHeight. Above maxHeight itself, the controllers
        // apply no lift.
        if (transform.position.y > maxHeight - 1)
            emergencyHeight.SetActive(true);
        else if (transform.position.y <= maxHeight - 1 & emergencyHeight.activeSelf)
            emergencyHeight.SetActive(false);


        // While the drone hangs on the cable disarmed, the arrow keys slide it along local y at
        // 0.5 units per second. Space starts the clamp coroutine, and moduleIsActive blocks a
        // restart until that run ends.
        if (cableDetector.GetComponent<CableTriggerController>().droneOnCable & !isArm)
        {
            if (Input.GetKey(KeyCode.UpArrow))
                transform.Translate(new Vector3(0, 0.5f * Time.deltaTime, 0), Space.Self);
            else if (Input.GetKey(KeyCode.DownArrow))
                transform.Translate(new Vector3(0, -0.5f * Time.deltaTime, 0), Space.Self);

            if (Input.GetKeyDown(KeyCode.Space))
                if (!moduleIsActive)
                {
                    moduleIsActive = true;
                    StartCoroutine("InstallClamp");
                }
        }

        // Crash sequence. The first frame records the time. After 4.2 s the black panel's alpha
        // rises by 1.5 per second. At 5 s the active scene reloads, which resets everything.
        if (fire.activeSelf)
        {
            if (breakTime == 0f)
            {
                breakTime = Time.time;
            }
            else
            {
                if (Time.time - breakTime > 4.2f)
                {
                    blackScreen.SetActive(true);
                    blackScreen.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp(blackScreen.GetComponent<Image>().color.a + Time.deltaTime * 1.5f, 0, 1));
                }
                if (Time.time - breakTime > 5)
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
            }
        }
    }

    /// <summary>
    /// The target tilt is stick × 40 degrees, and the error is target minus current Euler angle. An
    /// error below -180 gets 360 added, so stick 0 at angle 350 gives -350, which becomes 10. The
    /// errors are applied straight to the transform each step at gain -0.2, with the yaw stick as
    /// the third-axis rate.
    /// </summary>
    void LevelRotation()
    {
        double pitchTarget = (pitch * 40) - droneRotation[2];
        double rollTarget = (roll * 40) - droneRotation[0];

        if (pitchTarget < -180)
            pitchTarget += 360;
        if (rollTarget < -180)
            rollTarget += 360;

        //Определение новой высоты
        if (throttle > 65 | throttle < 55)
        {
            // Outside the 55..65 dead band, the target moves by (throttle/120 - 0.5)/20 per step,
            // but only while it stays within 1.5 of the current height in that direction. Throttle
            // 120 adds 0.025 per step and throttle 0 subtracts 0.025.
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
                targetHeight += ((throttle / 120) - 0.5f) / 20;
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
                targetHeight += ((throttle / 120) - 0.5f) / 20;

        }

        //Расчет газа
        levelThrottle = 20f + PID(heightPID, targetHeight - transform.position.y, 3f);
        // Lift is a base of 20 plus the PID output on the height error, with the integral limited
        // to ±3.
        levelThrottle = Mathf.Clamp(levelThrottle, 0f, 120f);

        //Расчет вращения
        transform.Rotate((float)pitchTarget * -0.2f, (float)rollTarget * -0.2f, yaw);

        if (transform.position.y > maxHeight)
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0f, 0f);
        else
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0f, levelThrottle * 0.7f);

        // Volume scales from 0.4 to 1.0 of the effects setting as levelThrottle goes from 0 to
        // 120.
        gameObject.GetComponent<AudioSource>().volume = (0.4f + levelThrottle / 200) * effectsVolume;
    }

    /// <summary>
    /// Uses a wider dead band of 50..70. With roll and pitch both within ±0.05 it holds position.
    /// Otherwise it tilts toward stick × 20 degrees at gain -0.1 and clears the position lock.
    /// </summary>
    void StabRotation()
    {
        if (throttle > 70 | throttle < 50)
        {
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
                targetHeight += ((throttle / 120) - 0.5f) / 20;
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
                targetHeight += ((throttle / 120) - 0.5f) / 20;
        }
        if (roll < 0.05 & roll > -0.05 & pitch < 0.05 & pitch > -0.05)
        {
            // First centred step: take the current point. If the drone was still drifting faster
            // than 0.3, take it once more after it slows.
            if (lockPosition == 0 | (lockPosition == 1 & speed < 0.3f))
            {
                targetPosition[0] = transform.position.x;
                targetPosition[1] = transform.position.z;

                lockPosition++;
            }
            // Here the stored angles themselves are wrapped into -180..180, rather than the
            // errors.
            if (droneRotation[2] > 180)
                droneRotation[2] -= 360;
            if (droneRotation[0] > 180)
                droneRotation[0] -= 360;
            // The PID is only updated while the scaled offset is under 4, i.e. below 0.04 local
            // units. Otherwise the previous target tilt is kept and the PID state is frozen.
            // Outputs are clamped to ±50 and the integral to ±2.
            if (Mathf.Abs(targetPointObject.transform.localPosition.y * 100) < 4f)
            {
                targetPitch = Mathf.Clamp(PID(xPID, targetPointObject.transform.localPosition.y * 100, 2f), -50f, 50f);

            }
            if (Mathf.Abs(targetPointObject.transform.localPosition.x * -100) < 4)
            {
                targetRoll = Mathf.Clamp(PID(yPID, targetPointObject.transform.localPosition.x * -100, 2f), -50f, 50f);
            }
            double pitchTarget = targetPitch - droneRotation[2];
            double rollTarget = targetRoll - droneRotation[0];
            // No hold tilt is applied until the drone is more than 0.1 above its start height.
            if (transform.position.y > startHeight + 0.1f)
            {
                transform.Rotate((float)pitchTarget * -0.05f, (float)rollTarget * -0.05f, yaw);
            }
        }
        else
        {
            double pitchTarget = (pitch * 20) - droneRotation[2];
            double rollTarget = (roll * 20) - droneRotation[0];

            if (pitchTarget < -180)
                pitchTarget += 360;
            if (rollTarget < -180)
                rollTarget += 360;
            transform.Rotate((float)pitchTarget * -0.1f, (float)rollTarget * -0.1f, yaw);
            lockPosition = 0;
        }

        levelThrottle = 20f + PID(heightPID, targetHeight - transform.position.y, 3f);
        levelThrottle = Mathf.Clamp(levelThrottle, 0f, 120f);

        if (transform.position.y > maxHeight)
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0f, 0f);
        else
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0f, levelThrottle * 0.7f);

        gameObject.GetComponent<AudioSource>().volume = (0.4f + levelThrottle / 200) * effectsVolume;
    }

    private float PID(float[] pidSettings, float input, float maxI = 3f)
    {
        pidSettings[5] = input; //Передаем текущее значение в метод
        pidSettings[0] += pidSettings[5] * (1 / 100f) * pidSettings[2];
        pidSettings[0] = Mathf.Clamp(pidSettings[0], -maxI, maxI);
        float pid = pidSettings[5] * pidSettings[1] + pidSettings[0] + (pidSettings[5] - pidSettings[4]) / (1 / 100f) * pidSettings[3];
        pidSettings[4] = pidSettings[5];
        return pid;
    }

    /// <summary>
    /// Parts 0 and 1 go to 12.266 + angle about x, and part 2 mirrors them at -(12.266 + angle). An
    /// angle of 0 is the rest pose.
    /// </summary>
    private void SetModuleAngle(float angle = 0f)
    {
        moduleParts[0].transform.localEulerAngles = new Vector3(12.266f + angle, 0, 0);
        moduleParts[1].transform.localEulerAngles = new Vector3(12.266f + angle, 0, 0);
        moduleParts[2].transform.localEulerAngles = new Vector3(-12.266f - angle, 0, 0);
    }

    /// <summary>
    /// Opens the clamp at 20°/s until the next step would pass 48 (about 2.4 s), then snaps to 48.
    /// It then sets parts 4 and 5, detaches part 3 from its parent, and waits 1 s. Finally it
    /// closes at the same rate to 0 and clears moduleIsActive so Space works again. Needs at least
    /// six moduleParts.
    /// </summary>
    public IEnumerator InstallClamp()
    {
        float moduleAngle = 0;
        while (true)
        {
            if (moduleAngle + 20f * Time.deltaTime <= 48)
            {
                moduleAngle += 20f * Time.deltaTime;
                SetModuleAngle(moduleAngle);
            }
            else
            {
                moduleAngle = 48f;
                SetModuleAngle(48f);
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        moduleParts[4].transform.localEulerAngles = new Vector3(0, 180, 0);
        moduleParts[5].transform.localEulerAngles = new Vector3(0, 0, 0);

        moduleParts[3].transform.parent = null;

        yield return new WaitForSeconds(1);

        while (true)
        {
            if (moduleAngle - 20f * Time.deltaTime >= 0)
            {
                moduleAngle -= 20f * Time.deltaTime;
                SetModuleAngle(moduleAngle);
            }
            else
            {
                SetModuleAngle(0f);
                break;
            }
            yield return new WaitForEndOfFrame();
        }
        moduleIsActive = false;
    }

    /// <summary>
    /// Formats as zero-padded MM:SS. For example, 125.7 s gives minutes 2 and seconds 5, shown as
    /// "02:05".
    /// </summary>
    private void UpdateTimer(float inputTime)
    {
        float minutes = Mathf.Floor(inputTime / 60);
        float seconds = Mathf.Floor(inputTime - minutes * 60);
        if (seconds >= 10)
        {
            if (minutes >= 10)
                flightTime.text = minutes.ToString() + ":" + seconds.ToString();
            else
                flightTime.text = "0" + minutes.ToString() + ":" + seconds.ToString();
        }
        else
        {
            if (minutes >= 10)
                flightTime.text = minutes.ToString() + ":0" + seconds.ToString();
            else
                flightTime.text = "0" + minutes.ToString() + ":0" + seconds.ToString();
        }

    }

    /// <summary>
    /// Hitting an object tagged Izolator shows the penalty notice and sets the cable detector's
    /// landExp to -200.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Izolator")
        {
            notification.GetComponent<Text>().text = "Столкновение с изолятором\n-200exp";
            notification.SetActive(true);
            cableDetector.GetComponent<CableTriggerController>().landExp = -200;
        }
    }

    /// <summary>
    /// Draws a red sphere of radius 0.02 at the rigidbody's world centre of mass, which shows the
    /// offset set in Start.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(GetComponent<Rigidbody>().worldCenterOfMass, 0.02f);
    }
}
