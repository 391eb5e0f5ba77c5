/*
 * Flies the Muha drone with assisted modes. ALTHOLD holds a target height through a PID and levels
 * the body toward a stick-set tilt. POSHOLD also locks a horizontal target point when the sticks
 * centre and tilts toward it through two more PIDs. Update reads the sticks and handles reset,
 * gimbal camera keys, mode cycling, stick-gesture arming, height, speed and timer readouts, the
 * ceiling warning and, once fire shows, a fade to black and a scene reload. FixedUpdate runs the
 * chosen mode while armed and spins the propellers. CollisionDetectMuha reads notification and
 * failedText from here and clears isArm.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DroneControllerMuha : MonoBehaviour
{
    public float pitch;
    public float roll;
    public float yaw;
    public float throttle;
    /// <summary>
    /// Set in Start from the Ceiling object's height, truncated to int; thrust stops above it.
    /// </summary>
    public int maxHeight;

    public int flightMode;
    public int activeCamera;

    /// <summary>
    /// Height the PID aims for. It is reset to 0.01 below the current height on start, on mode
    /// change and on arming.
    /// </summary>
    public float targetHeight;
    public float startHeight;
    public float levelThrottle;
    public float cameraAngleX;
    public float cameraAngleY;

    /// <summary>
    /// Time.time of the last speed sample; speed is recomputed every 0.2 s from the XZ distance
    /// moved since then.
    /// </summary>
    public float speedCalculateTime;

    public float startFlightTime;

    public float speed;

    [SerializeField] Vector3 droneRotation;
    [SerializeField] Vector3 startPosition;

    /// <summary>
    /// Both arrays hold world x at index 0 and z at index 1.
    /// </summary>
    float[] targetPosition = new float[2];
    float[] oldPosition = new float[2];

    /// <summary>
    /// Zero means idle: breakTime is set when fire first appears, and armTime when an arm or disarm
    /// gesture starts.
    /// </summary>
    float breakTime;
    float armTime;
    float effectsVolume;
    float musicVolume;

    /// <summary>
    /// Counts position locks since the sticks were centred. Values 0 and 1 allow a relock, 2 keeps
    /// the point, and stick input resets it to 0.
    /// </summary>
    byte lockPosition;

    float targetRoll;
    float targetPitch;

    [SerializeField] float[] heightPID = new float[6];
    [SerializeField] float[] xPID = new float[6];
    [SerializeField] float[] yPID = new float[6];

    [SerializeField] public GameObject[] cameras;
    [SerializeField] public GameObject[] mainCameraParts;
    [SerializeField] public GameObject[] propellers;

    [SerializeField] public GameObject accelerometr;
    [SerializeField] public GameObject targetPointObject;
    [SerializeField] public GameObject fire;
    [SerializeField] public GameObject joysticLeft;
    [SerializeField] public GameObject joysticRight;
    [SerializeField] public GameObject emergencyHeight;
    [SerializeField] public GameObject blackScreen;
    [SerializeField] public GameObject notification;
    [SerializeField] public GameObject failedText;

    [SerializeField] Text flightModeText;
    [SerializeField] Text heightText;
    [SerializeField] Text speedText;
    [SerializeField] Text flightTime;

    public bool isArm;
    public bool freeze;

    DroneCameraSwitcher cameraSwitcher;

    private void Start()
    {
        blackScreen = GameObject.Find("Black Panel");
        notification = GameObject.Find("Notification");

        failedText = GameObject.Find("Fail text");

        cameraSwitcher = new DroneCameraSwitcher(cameras);

        // isArm is passed as a delegate, so its current value is read each time the delegate runs.
        DroneSound.Attach(gameObject, () => isArm, fire);

        failedText.SetActive(false);
        blackScreen.SetActive(false);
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
    }

    private void FixedUpdate()
    {      
            // The marker is kept at the target x and z at the drone's current height, and
            // stabRotation reads its localPosition as the position error.
            targetPointObject.transform.position = new Vector3(targetPosition[0], transform.position.y, targetPosition[1]);
            droneRotation = accelerometr.transform.rotation.eulerAngles;
            if (isArm)
            {
                switch (flightMode)
                {
                    case 0:
                        levelRotation();
                        break;
                    case 1:
                        stabRotation();
                        break;                
                }
                for (int i = 0; i < 4; i++)
                {
                    // The first two propellers spin one way and the last two the other.
                    if (i < 2)
                    {
                        propellers[i].transform.Rotate(0, 0, -30);
                    }
                        else
                    {
                        propellers[i].transform.Rotate(0, 0, 30);
                    }
                }
            }
    }

    private void Update()
    {

        if (!freeze)
        {
            throttle = (SimulatorSettings.Calibration.ReadAxis(0) + 0.5f) * 120;
            roll = SimulatorSettings.Calibration.ReadAxis(3);
            pitch = SimulatorSettings.Calibration.ReadAxis(2);
            yaw = SimulatorSettings.Calibration.ReadAxis(1);
            // The markers move only while the sticks are read, so they freeze along with the
            // input.
            joysticLeft.transform.localPosition = new Vector3(Mathf.Clamp(yaw * 100, -50, 50), Mathf.Clamp(throttle / 1.2f - 50, -50, 50), 0);
            joysticRight.transform.localPosition = new Vector3(Mathf.Clamp(roll * 100, -50, 50), Mathf.Clamp(pitch * 100, -50, 50), 0);
        }
        if (Input.GetKeyDown(KeyCode.R) & !fire.activeSelf)
        {
            transform.position = startPosition;
            // Reset uses a fixed orientation rather than a saved start rotation, and it is blocked
            // once fire shows.
            transform.localEulerAngles = new Vector3(-90, 90, 0);
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        // Gimbal keys act only on camera 0. W and S tilt between -89 and 30 degrees, and A and D
        // pan within ±150, at 30 degrees per second.
        if (Input.GetKey(KeyCode.S) & cameraAngleX > -89 & activeCamera == 0)
        {
            cameraAngleX += -1 * 30 * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.W) & cameraAngleX < 30 & activeCamera == 0)
        {
            cameraAngleX += 1 * 30 * Time.deltaTime;
        }
        if (Input.GetKey(KeyCode.A) & cameraAngleY > -150 & activeCamera == 0)
        {
            cameraAngleY += -1 * 30 * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.D) & cameraAngleY < 150 & activeCamera == 0)
        {
            cameraAngleY += 1 * 30 * Time.deltaTime;
        }
        mainCameraParts[0].transform.localEulerAngles = new Vector3(0, -cameraAngleX, 0);
        mainCameraParts[2].transform.localEulerAngles = new Vector3(0, 0, cameraAngleY + 90);
        // Switching mode re-anchors the height target, and for POSHOLD the position target, to
        // where the drone is now so it does not jump.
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
        if (Input.GetKeyDown(KeyCode.T) & !fire.activeSelf & isArm)
        {
            isArm = false;
            gameObject.GetComponent<AudioSource>().enabled = false;
        }
        // Arming gesture: throttle below 10, the drone nearly still (speed under 0.05) and yaw
        // held above 0.45 for 3 seconds arms it. Yaw held below -0.4 while armed disarms after 3
        // seconds. Any break in the gesture resets armTime.
        if (throttle < 10 & !fire.activeSelf) 
        {
            if ((yaw > 0.4 | yaw < -0.4f) & GetComponent<Rigidbody>().velocity.magnitude < 0.05f)
            {
                if (yaw > 0.45 & !isArm)
                {
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else if (Time.time - armTime >= 3)
                    {
                        targetHeight = transform.position.y - 0.01f;
                        isArm = true;
                        if (startFlightTime == 0)
                            startFlightTime = Time.time;
                        gameObject.GetComponent<AudioSource>().enabled = true;
                        armTime = 0;
                    }
                }
                else if (yaw < -0.045f & isArm)
                {
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else if (Time.time - armTime >= 3)
                    {
                        isArm = false;
                        gameObject.GetComponent<AudioSource>().enabled = false;
                        armTime = 0;
                    }
                }
                else
                {
                    armTime = 0;
                }
                // Yaw is cleared during the gesture so the held stick does not also turn the drone
                // in FixedUpdate.
                yaw = 0;
            }
            else
                armTime = 0;
        }
        else
        {
            if (armTime != 0)
            {
                armTime = 0;
            }
        }
        // Height is shown relative to the start with one truncated decimal; for example, -1.37
        // becomes 1.37 and shows as -1.3m.
        float height = transform.position.y - startHeight;
        if (height >= 0)
        {
            heightText.text = (Mathf.Floor(height)).ToString() + "." + (Mathf.Floor((height - Mathf.Floor(height)) * 10)).ToString() + "m";
        }
        else
        {
            height = -height;
            heightText.text = "-" + (Mathf.Floor(height)).ToString() + "." + (Mathf.Floor((height - Mathf.Floor(height)) * 10)).ToString() + "m";
        }
        cameraSwitcher.HandleInput(ref activeCamera);
        
        if(Time.time - speedCalculateTime > 0.2f)
        {
            // For example, moving 0.3 in x and 0.4 in z gives 0.5/0.2 = 2.5, shown as 2.5m/s.
            speed = Mathf.Pow(Mathf.Pow(transform.position.x - oldPosition[0], 2) + Mathf.Pow(transform.position.z - oldPosition[1], 2), 0.5f) / 0.2f;
            oldPosition[0] = transform.position.x;
            oldPosition[1] = transform.position.z;
            
            speedText.text = (Mathf.Floor(speed)).ToString() + "." + (Mathf.Floor((speed - Mathf.Floor(speed)) * 10)).ToString() + "m/s";
            speedCalculateTime = Time.time;
        }
        if (startFlightTime != 0)
            UpdateTimer(Time.time - startFlightTime);
        // The warning appears one unit below the ceiling height.
        if (transform.position.y > (maxHeight - 1))
        {
            emergencyHeight.SetActive(true);
        }
        else if (transform.position.y <= (maxHeight - 1) & emergencyHeight.activeSelf)
        {
            emergencyHeight.SetActive(false);
        }
        // After fire appears, the screen fades to black from 4.2 s at 1.5 alpha per second, and
        // the scene reloads after 5 s.
        if(fire.activeSelf)
        {
            if (breakTime == 0)
                breakTime = Time.time;
            else if (Time.time - breakTime > 4.2)
            {
                blackScreen.SetActive(true);
                blackScreen.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp(blackScreen.GetComponent<Image>().color.a + Time.deltaTime * 1.5f, 0, 1));
            }
            if (Time.time - breakTime > 5)
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }
    private void levelRotation()
    {
        // Uses the same wrapped tilt error as the Mobula horizon mode, so a stick at ±1 asks for
        // ±40 degrees.
        double targetPitch = pitch * 40 - droneRotation[2];
        double targetRoll = roll * 40 - droneRotation[0];

        if (targetPitch < -180)
        {
            targetPitch += 360;
        }
        if (targetRoll < -180)
        {
            targetRoll += 360;
        }

        // Throttle between 55 and 65 is a dead zone. Outside it, the target moves by (throttle/120
        // - 0.5)/20 per step, so throttle 120 adds 0.025. It stops moving once it leads the drone
        // by 1.5 units.
        if (throttle > 65 | throttle < 55)
        {
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
                targetHeight += ((throttle / 120 - 0.5f) / 20);
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
                targetHeight += ((throttle / 120 - 0.5f) / 20);
        }
        
        // Base 20 plus the height PID with its integral capped at ±3, clamped to 0..120 and
        // doubled as thrust.
        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y, 3);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);

        transform.Rotate((float)targetPitch * -0.2f, (float)targetRoll * -0.2f, yaw);

        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, levelThrottle * 2);
        }
        // Motor volume rises with thrust, from 0.4 to 1.0 of the effects volume.
        gameObject.GetComponent<AudioSource>().volume = (0.4f + levelThrottle / 200) * effectsVolume;
    }
    private void stabRotation()
    {
        // This dead zone is wider than in ALTHOLD, from 50 to 70.
        if (throttle > 70 | throttle < 50)
        {
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
                targetHeight += ((throttle / 120 - 0.5f) / 20);
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
                targetHeight += ((throttle / 120 - 0.5f) / 20);
        }

            if (roll < 0.05 & roll > -0.05 & pitch < 0.05 & pitch > -0.05)  //если юзер не управляет дроном, дрон выходит на скорость 0, выравнивается по горизонту, выставляет высоту на свое текущее целевое положение
            {
                // & binds tighter than |, so this locks when lockPosition is 0, or once more when
                // it is 1 and speed has dropped under 0.3. That second lock takes the point where
                // the drone actually stops.
                if (lockPosition == 0 | lockPosition == 1 & speed < 0.3f)
                {
                    targetPosition[0] = transform.position.x;
                    targetPosition[1] = transform.position.z;
                    lockPosition++;
                }
                
                // Angles over 180 are mapped to negative values so they can be compared with
                // signed targets; for example, 350 becomes -10.
                if (droneRotation[2] > 180)
                    droneRotation[2] -= 360;
                if (droneRotation[0] > 180)
                    droneRotation[0] -= 360;

                //целевой наклон дрона при удержании позиции
                

                if (Mathf.Abs(targetPointObject.transform.localPosition.y * 100) < 4f)
                    targetPitch = Mathf.Clamp(PID(xPID, targetPointObject.transform.localPosition.y * 100, 2), -50, 50);
                // Each axis PID runs only within 4 units of scaled offset, which is 0.04 in local
                // position. Farther out, the previous target tilt is kept, clamped to ±50.
                if (Mathf.Abs(targetPointObject.transform.localPosition.x * -100) < 4f)
                    targetRoll = Mathf.Clamp(PID(yPID, targetPointObject.transform.localPosition.x * -100, 2), -50, 50);

                 double pitchError = targetPitch - droneRotation[2];
                 double rollError = targetRoll - droneRotation[0];

                // Position hold tilts the body only once it is 0.1 above the start height, so no
                // correcting tilt is applied near the ground.
                if (transform.position.y > startHeight + 0.1f)
                    transform.Rotate((float)pitchError * -0.05f, (float)rollError * -0.05f, yaw);
            }       
        

        else
        {
            // With the sticks moved, tilt follows the stick at half the ALTHOLD range and gain.
            // The lock counter resets so the next centring takes a new point.
            double targetPitch = pitch * 20 - droneRotation[2];     
            double targetRoll = roll * 20 - droneRotation[0];

            if (targetPitch < -180)
            {
                targetPitch += 360;
            }
            if (targetRoll < -180)
            {
                targetRoll += 360;
            }

            transform.Rotate((float)targetPitch * -0.1f, (float)targetRoll * -0.1f, yaw);     

            lockPosition = 0;
        }

        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y, 3);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);

        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, levelThrottle * 2);
        }
        gameObject.GetComponent<AudioSource>().volume = (0.4f + levelThrottle / 200) * effectsVolume;
    }
    /// <summary>
    /// Runs once per physics step and treats each step as 0.01 s. The integral grows by
    /// error*0.01*Ki and is clamped to ±maxI, and the derivative is (error - previous)/0.01*Kd. For
    /// example, an error of 0.5 after 0.4 gives a derivative term of 10*Kd.
    /// </summary>
    private float PID(float[] pidSettings, float input, float maxI = 3)
    {
        pidSettings[5] = input;

        pidSettings[0] += pidSettings[5] * 0.01f * pidSettings[2];
        pidSettings[0] = Mathf.Clamp(pidSettings[0], -maxI, maxI);
        float output = (pidSettings[5] * pidSettings[1]) + pidSettings[0] + ((pidSettings[5] - pidSettings[4])/0.01f)*pidSettings[3];
        pidSettings[4] = pidSettings[5];
        return output;
    }
    private void UpdateTimer(float inputTime)
    {
        // Uses the same mm:ss formatting as the Mobula controller.
        float minutes = Mathf.Floor(inputTime/60);
        float seconds = Mathf.Floor(inputTime - minutes * 60);
        if (seconds >= 10)
        {
            if (minutes >= 10)
            {
                flightTime.text = minutes.ToString() + ":" + seconds.ToString();
            }
            else
            {
                flightTime.text = "0" + minutes.ToString() + ":" + seconds.ToString();
            }
        }
        else
        {
            if (minutes >= 10)
            {
                flightTime.text = minutes.ToString() + ":0" + seconds.ToString();
            }
            else
            {
                flightTime.text = "0" + minutes.ToString() + ":0" + seconds.ToString();
            }
        }
    }
}
