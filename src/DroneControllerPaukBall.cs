/*
 * Flies a simulated drone from calibrated stick axes. Update reads the sticks and handles arming
 * gestures, respawn, mode and disarm keys, the HUD readouts and the crash fade-out with scene
 * reload. FixedUpdate, only while armed, runs LevelRotation (ALTHOLD) or StabRotation (POSHOLD).
 * Each of these turns the body toward a target angle and pushes it along its local Z axis with a
 * height PID. PID state lives in per-axis float arrays that PID updates in place between calls.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DroneControllerPaukBall : MonoBehaviour
{
    [SerializeField] public float pitch;
    [SerializeField] public float roll;
    [SerializeField] public float yaw;
    [SerializeField] public float throttle;
    [SerializeField] public int maxHeight; // Максимальная высота
    [SerializeField] public int flightMode;
    [SerializeField] public int activeCamera;
    [SerializeField] public float targetHeight;
    [SerializeField] public float startHeight;
    [SerializeField] public float levelThrottle;
    [SerializeField] public float speedCalculateTime;
    [SerializeField] public float startFlightTime;
    [SerializeField] public float speed;
    [SerializeField] float[] targetPosition = new float[2];
    [SerializeField] float[] oldPosition = new float[2];
    [SerializeField] float breakTime;
    [SerializeField] float armTime;
    [SerializeField] Vector3 droneRotation;
    [SerializeField] Vector3 startPosition;
    
    [SerializeField] public bool isArm;
    [SerializeField] float[] heightPID = new float[6]; //intergrall,P, I, D , lastInput, lastInput
    [SerializeField] float[] xPID = new float[6]; 
    [SerializeField] float[] yPID = new float[6];
    [SerializeField] public bool freeze;
    /// <summary>
    /// Counts position captures while the sticks are centred in POSHOLD: 0 captures at once, 1
    /// captures again once speed drops under 0.3, and 2 stops capturing until a stick moves.
    /// </summary>
    byte lockPosition;
    float targetRoll;
    float targetPitch;
    [SerializeField] public GameObject[] cameras;
    [SerializeField] public GameObject[] propellers;
    [SerializeField] public GameObject accelerometr;
    [SerializeField] public GameObject targetPointObject;
    [SerializeField] public GameObject fire;
    [SerializeField] public GameObject cableDetector;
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
    float effectsVolume;
    float musicVolume;
    DroneCameraSwitcher cameraSwitcher;
    void Start()
    {   
        // Scene objects are looked up by name, overriding any inspector assignment, so objects
        // with these exact names must exist.
        blackScreen = GameObject.Find("Black Panel");
        notification = GameObject.Find("Notification");
        failedText = GameObject.Find("Fail text");
        cameraSwitcher = new DroneCameraSwitcher(cameras);
        DroneSound.Attach(gameObject, () => isArm, fire);
        failedText.SetActive(false);
        blackScreen.SetActive(false);
        // The ceiling height is truncated to an int, e.g. a ceiling at y 12.8 gives a limit of 12.
        maxHeight = (int)GameObject.Find("Ceiling").transform.position.y;
        // The 0.01 m offset puts the height target just below the drone so the hold does not start
        // climbing.
        targetHeight = transform.position.y-0.01f;
        startHeight = transform.position.y;
        startPosition = transform.position;
        oldPosition[0] = transform.position.x;
        oldPosition[1] = transform.position.z;
        switch (flightMode)
        {
            case 0: // ALT
                flightModeText.text = "ALTHOLD";
                targetHeight = transform.position.y - 0.01f;
                break;
            case 1: // POS
                flightModeText.text = "POSHOLD";
                targetHeight = transform.position.y - 0.01f;
                targetPosition[0] = transform.position.x;
                targetPosition[1] = transform.position.z;
                break;
        }
        // Read once, so later changes to the effects setting do not reach this drone's volume.
        effectsVolume = SimulatorSettings.Effects;
    }

    void FixedUpdate()
    {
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

            // Needs at least eight propellers: the first four spin one way and the rest the other,
            // 30 degrees per physics step.
            for (int i = 0; i < 8; i++)
            {
                if (i < 4)
                {
                    propellers[i].transform.Rotate(0f, 0f, -30f);
                }
                else
                {
                    propellers[i].transform.Rotate(0f, 0f, 30f);
                }
            }
        }
    }
    void Update()
    {
        // The target marker is placed at the held XZ position but at the drone's current height.
        targetPointObject.transform.position = new Vector3(targetPosition[0], transform.position.y, targetPosition[1]);
        if (!freeze)
        {
            // Stick values keep their last reading while frozen. An axis reading of 0 gives
            // throttle 60, the centre of the height-hold deadband.
            throttle = (SimulatorSettings.Calibration.ReadAxis(0) + 0.5f) * 120f;
            roll = SimulatorSettings.Calibration.ReadAxis(3);
            pitch = SimulatorSettings.Calibration.ReadAxis(2);
            yaw = SimulatorSettings.Calibration.ReadAxis(1);


            // Maps sticks onto on-screen joystick knobs within ±50 units; throttle 60 lands at 0.
            joysticLeft.transform.localPosition = new Vector3(Mathf.Clamp(yaw * 100, -50, 50), Mathf.Clamp(throttle / 1.2f - 50, -50, 50), 0);
            joysticRight.transform.localPosition = new Vector3(Mathf.Clamp((roll) * 100, -50, 50), Mathf.Clamp((pitch) * 100, -50, 50), 0);
                
        }
        // Respawn is refused after a crash and resets pose and velocities but leaves the arm state
        // unchanged.
        if (Input.GetKeyDown(KeyCode.R) & !fire.activeSelf)//респавн
        {
            transform.position = startPosition;
            transform.localEulerAngles = new Vector3(-90f, 90f, 0f);
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        if (Input.GetKeyDown(KeyCode.M))//Переключение режимов
        {
            // Cycles 0, 1, 0; each switch captures the current height, and in POSHOLD the current
            // position, so the drone holds where it is.
            flightMode = flightMode + 1;
            if (flightMode == 2)
            {
                flightMode = 0;
            }
            switch (flightMode)
            {
                case 0: // ALT
                    flightModeText.text = "ALTHOLD";
                    targetHeight = transform.position.y - 0.01f;
                    break;
                case 1: // POS
                    flightModeText.text = "POSHOLD";
                    targetHeight = transform.position.y - 0.01f;
                    targetPosition[0] = transform.position.x;
                    targetPosition[1] = transform.position.z;
                    break;
            }
        }
        if(Input.GetKeyDown(KeyCode.T) & !fire.activeSelf & isArm) //трешхолд 
        {
            isArm = false;
            gameObject.GetComponent<AudioSource>().enabled = false;
            
        }
        // Arming gestures need low throttle, a yaw stick past ±0.4 and a nearly still drone;
        // armTime 0 means no gesture is running, and the first qualifying frame records its start.
        if (throttle < 10  &  !fire.activeSelf)
        {
            if ((yaw > 0.4 | yaw < -0.4f) & GetComponent<Rigidbody>().velocity.magnitude < 0.05f)
            {
                if (yaw > 0.45f & isArm == false)
                {
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else
                    {
                        // After the stick is held for 3 seconds the drone arms with its height
                        // target just below itself, and the flight timer starts only on the first
                        // arming.
                        if ((Time.time - armTime) >= 3)
                        {
                            targetHeight = transform.position.y - 0.01f;
                            isArm = true;
                            if (startFlightTime == 0)
                            {
                                startFlightTime = Time.time;
                            }
                            gameObject.GetComponent<AudioSource>().enabled = true;
                            armTime = 0;
                        }
                    }

                }
                else if (yaw < -0.045f & isArm == true)
                {
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else
                    {
                        if ((Time.time - armTime) >= 3)
                        {
                            isArm = false;
                            gameObject.GetComponent<AudioSource>().enabled = false;
                            armTime = 0;
                        }
                    }
                }
                else
                {
                    armTime = 0;
                }
                // Zeroing yaw keeps the gesture stick from also turning the drone.
                yaw = 0;
            }
            else
            {
                armTime = 0;
            }
        }
        else if(armTime !=0)
        {
            armTime = 0;
        }
        float displayHeight = transform.position.y - startHeight;//Вывод данных полета
        if(displayHeight>= 0){
            // Prints whole metres and the floored tenth, e.g. 2.37 gives "2.3m".
            heightText.text = Mathf.Floor(displayHeight).ToString() + "." + Mathf.Floor(((displayHeight - Mathf.Floor(displayHeight)) * 10)).ToString() + "m";
        }
        else
        {
            // Negative heights are flipped first so flooring works on the magnitude: -0.37 gives
            // "-0.3m" rather than "-1.6m".
            displayHeight = -displayHeight;
            heightText.text = "-" + Mathf.Floor(displayHeight).ToString() + "." + Mathf.Floor(((displayHeight - Mathf.Floor(displayHeight)) * 10)).ToString() + "m";
        }

        cameraSwitcher.HandleInput(ref activeCamera);
        // Calculate speed
        if (Time.time - speedCalculateTime > 0.2f)
        {

            // Horizontal distance since the last sample divided by 0.2 s, e.g. 0.3 m moved gives
            // 1.5 and "1.5m/s".
            speed = Mathf.Pow((Mathf.Pow((transform.position.x - oldPosition[0]), 2) + Mathf.Pow((transform.position.z - oldPosition[1]), 2)), 0.5f) / 0.2f;
            oldPosition[0] = transform.position.x;
            oldPosition[1] = transform.position.z;
            speedText.text = Mathf.Floor(speed).ToString() + "." + Mathf.Floor(((speed - Mathf.Floor(speed)) * 10)).ToString() + "m/s";
            speedCalculateTime = Time.time;
        }
        if (startFlightTime != 0)
        {
            UpdateTimer(Time.time - startFlightTime);
        }
        // The warning shows within 1 m of the ceiling limit and is hidden once back below it.
        if (transform.position.y > maxHeight - 1)
        {
            emergencyHeight.SetActive(true);
        }
        else if (transform.position.y <= maxHeight - 1 & emergencyHeight.activeSelf)
        {
            emergencyHeight.SetActive(false);
        }
        if (fire.activeSelf)
        {
            // The first frame with fire visible records the crash time; after 4.2 s the black
            // panel fades in at 1.5 alpha per second, and after 5 s the scene reloads.
            if (breakTime == 0)
            {
                breakTime = Time.time;
            }
            else if ((Time.time - breakTime) > 4.2)
            {
                blackScreen.SetActive(true);
                blackScreen.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp(blackScreen.GetComponent<Image>().color.a + Time.deltaTime * 1.5f, 0, 1));
                if ((Time.time - breakTime) > 5)
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex); // рестарт симулятора
                }
            }
            
            return;
        }//Разбился перезапустить симулятор
        
                                                     
    }

    void LevelRotation()
    {
        // Stick deflection maps to a target angle of up to 40 degrees per unit. Euler angles come
        // in 0 to 360, so an error below -180 is wrapped, e.g. stick 0 at 350 degrees gives -350,
        // then 10.
        double pitchError = pitch * 40 - droneRotation[2];
        double rollError = roll * 40 - droneRotation[0];
        if (pitchError < -180)
        {
            pitchError += 360;
        }
        if (rollError < -180)
        {
            rollError += 360;
        }
        // Outside the 55 to 65 deadband the target height moves by (throttle/120 - 0.5)/20 per
        // step, e.g. throttle 120 adds 0.025 m. It is only moved while it stays within 1.5 m of
        // the drone in that direction.
        if (throttle > 65 | throttle < 55)
        {
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
            {
                targetHeight += ((throttle / 120) - 0.5f) / 20f;
            }
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
            {
                targetHeight += ((throttle / 120) - 0.5f) / 20f;
            }
        }
        // Base thrust of 20 plus the height PID, with the integral capped at ±3 and the result
        // clamped to 0 to 120; above the ceiling no thrust is applied.
        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y, 3);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);
        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0, levelThrottle * 2);
        }
        // A proportional turn of 0.2 of the angle error per physics step, with yaw applied
        // directly.
        transform.Rotate((float)pitchError * -0.2f, (float)rollError * -0.2f, yaw);
        // Volume grows with thrust, e.g. levelThrottle 60 gives 0.7 times the effects volume.
        gameObject.GetComponent<AudioSource>().volume = (0.4f + (levelThrottle / 200f)) * effectsVolume;
    }
    void StabRotation()
    {
        // Same height-target nudging as LevelRotation, but with a wider 50 to 70 deadband.
        if (throttle > 70 | throttle < 50)
        {
            if (throttle > 60 & targetHeight - transform.position.y < 1.5f)
            {
                targetHeight += ((throttle / 120) - 0.5f) / 20f;
            }
            else if (throttle < 60 & targetHeight - transform.position.y > -1.5f)
            {
                targetHeight += ((throttle / 120) - 0.5f) / 20f;
            }
        }
        
        // With both sticks centred the drone holds position, and angles are remapped to -180 to
        // 180 so they compare directly with signed targets.
        if (roll < 0.05 & roll > -0.05 & pitch < 0.05 & pitch > -0.05) // Стабилизация принятие координат
        {
            if (lockPosition == 0 | lockPosition == 1 & speed < 0.3f)
            {
                targetPosition[0] = transform.position.x;
                targetPosition[1] = transform.position.z;
                lockPosition +=1;
            }
            if (droneRotation[2] > 180)
            {
                droneRotation[2] -= 360;
            }
            if (droneRotation[0] > 180)
            {
                droneRotation[0] -= 360;
            }
            Debug.Log(targetPointObject.transform.localPosition.x);
            // The position PIDs run only while the marker's local offset, scaled by 100, is under
            // 4. Otherwise the previous target angle is kept, and results are clamped to ±50
            // degrees.
            if (Mathf.Abs(targetPointObject.transform.localPosition.y * 100) < 4)
            {
                targetPitch = Mathf.Clamp(PID(xPID, targetPointObject.transform.localPosition.y * 100, 2), -50, 50);
            }
            if (Mathf.Abs(targetPointObject.transform.localPosition.x * -100) < 4)
            {
                targetRoll = Mathf.Clamp(PID(yPID, targetPointObject.transform.localPosition.x * -100, 2), -50, 50);
            }
            double pitchError = targetPitch - droneRotation[2];
            double rollError = targetRoll -  droneRotation[0];
            // No tilt correction is applied until the drone is 0.1 m above its start height.
            if(transform.position.y > startHeight +0.1f)
            {
                transform.Rotate((float)pitchError * -0.05f, (float)rollError * -0.05f, yaw);
            }
            

        }
        else
        {
            // Manual flight in POSHOLD: up to 20 degrees per unit of stick at half the ALTHOLD
            // gain. Resetting lockPosition makes the next release capture a fresh hold point.
            double pitchError = pitch * 20 - droneRotation[2];
            double rollError = roll * 20 - droneRotation[0];
            if (pitchError < -180)
            {
                pitchError += 360;
            }
            if (rollError < -180)
            {
                rollError += 360;
            }
            transform.Rotate((float)pitchError * -0.1f, (float)rollError * -0.1f, yaw);
            lockPosition = 0;
        }// высота
        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y, 3);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);
        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0f, 0, levelThrottle * 2);
        }
        gameObject.GetComponent<AudioSource>().volume = (0.4f + (levelThrottle / 200f)) * effectsVolume;
    }
    float PID(float[] pidSettings, float input, float maxI = 3)
    {
        pidSettings[5] = input;
        pidSettings[0] = pidSettings[0] + (pidSettings[5] * 0.01f * pidSettings[2]);
        pidSettings[0] = Mathf.Clamp(pidSettings[0], -maxI, maxI);
        float output = (pidSettings[5] * pidSettings[1]) + pidSettings[0] + ((pidSettings[5] - pidSettings[4]) / 0.01f * pidSettings[3]);
        pidSettings[4] = pidSettings[5];
        return output;
    }
    void UpdateTimer(float inputTime)
    {
        // Formats mm:ss with zero padding, e.g. 65.4 s gives 1 minute and 5 seconds, shown as
        // "01:05".
        float min = Mathf.Floor(inputTime / 60f);
        float second = Mathf.Floor(inputTime -(min * 60f));
        if (second >= 10)
        {
            if (min >= 10)
            {
                flightTime.text = min.ToString() +":"+second.ToString();
            }
            else
            {
                flightTime.text = "0" + min.ToString() + ":" + second.ToString();
            }
        }
        else
        {
            if (min >= 10)
            {
                flightTime.text = min.ToString() + ":0" + second.ToString();
            }
            else
            {
                flightTime.text = "0" + min.ToString() + ":0" + second.ToString();
            }                                                        
        }
    }
    void OnCollisionEnter(Collision collision) // Столкновение с изолятором
    {
        // Unlike the pipe warning, this sets and shows the message without restarting a panel that
        // is already visible.
        if (collision.gameObject.tag == "Izolator")
        {
            notification.GetComponent<Text>().text = "Столкновение с изолятором\n-200exp";
            notification.SetActive(true);
        }

    }

}
