/*
 * Flies the Mobula drone from calibrated stick axes read each Update. FixedUpdate applies either
 * ACRO rotation, which turns the body directly by stick input, or HRZN rotation, which steers
 * toward a stick-set tilt measured from the accelerometr object, plus thrust along local Z below
 * max_height. Update also handles reset on R, mode cycling on M, arming on T, camera switching,
 * the emergency height warning, the on-screen joystick markers and the flight timer, which starts
 * on the first arm.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DroneControllerMobula : MonoBehaviour
{
    /// <summary>
    /// Above this world height thrust is zero; the warning shows from 19, one unit lower.
    /// </summary>
    public const int  max_height = 20;

    public float pitch;
    public float roll;
    public float yaw;
    public float throttle;
    public int flightMode;
    public int activeCamera;
    /// <summary>
    /// FixedUpdate rotates, pushes or spins the propellers only when this is true.
    /// </summary>
    public bool isArm;

    /// <summary>
    /// Zero means not yet armed; the timer text is not updated until T sets it.
    /// </summary>
    public float startFlightTime;

    /// <summary>
    /// When true, the last stick values are kept because Update skips reading them.
    /// </summary>
    public bool freeze;
    
    Vector3 droneRotation;

    [SerializeField] GameObject[] propellers;
    [SerializeField] GameObject[] cameras;
    [SerializeField] GameObject accelerometr;
    [SerializeField] GameObject joysticLeft;
    [SerializeField] GameObject joysticRight;
    [SerializeField] GameObject emergencyHeight;
    [SerializeField] Text flightModeText;
    [SerializeField] Text flightTime;

    Vector3 startPosition;
    Vector3 startRotation;

    DroneCameraSwitcher cameraSwitcher;

    private void Start()
    {
        cameraSwitcher = new DroneCameraSwitcher(cameras);

        GameObject black = GameObject.Find("Black Panel");
        GameObject failedText = GameObject.Find("Fail text");

        failedText.SetActive(false);
        black.SetActive(false);
        startPosition = transform.position;
        startRotation = transform.rotation.eulerAngles;

        switch (flightMode)
        {
            case 0:
                flightModeText.text = "ACRO";
                break;
            case 1:
                flightModeText.text = "HRZN";
                break;
        }
    }

    private void FixedUpdate()
    {
        droneRotation = accelerometr.transform.rotation.eulerAngles;
        if (isArm)
        {
            switch (flightMode)
            {
                case 0:
                    acroRotation();
                    break;
                case 1:
                    hrznRotation();
                    break;
            }
        }
    }

    private void Update()
    {
        if (!freeze)
        {
            // A reading of -0.5 gives 0 throttle, 0 gives 60 and 0.5 gives 120.
            throttle = (SimulatorSettings.Calibration.ReadAxis(0) + 0.5f) * 120;
            roll = SimulatorSettings.Calibration.ReadAxis(3);
            pitch = SimulatorSettings.Calibration.ReadAxis(2);
            yaw = SimulatorSettings.Calibration.ReadAxis(1);
        }
        if(Input.GetKeyDown("r"))
        {
            transform.position = startPosition;
            // Velocities are zeroed too, otherwise the body keeps its momentum after the teleport.
            transform.localEulerAngles = startRotation;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        if(Input.GetKeyDown(KeyCode.M))
        {
            flightMode++;
            if (flightMode == 2)
                flightMode = 0;

            switch (flightMode)
            {
                case 0:
                    flightModeText.text = "ACRO";
                    break;
                case 1:
                    flightModeText.text = "HRZN";
                    break;
            }
        }
        if (Input.GetKeyDown(KeyCode.T))
        {
            isArm = !isArm;
            // Only the first arm starts the clock; later toggles do not restart it.
            if (startFlightTime == 0)
            {
                startFlightTime = Time.time;
            }
        }
        cameraSwitcher.HandleInput(ref activeCamera);

        if(startFlightTime != 0)        
            updateTimer(Time.time - startFlightTime);
        
        if(transform.position.y > 19 & !emergencyHeight.activeSelf)
        {
            emergencyHeight.SetActive(true);
        }
        else if(transform.position.y <= 19 & emergencyHeight.activeSelf)
        {
            emergencyHeight.SetActive(false);
        }

        // Markers stay within ±50 UI units, and throttle 60 maps to the centre because 60/1.2 - 50
        // is 0.
        joysticLeft.transform.localPosition = new Vector3(Mathf.Clamp(yaw * 100, -50, 50), Mathf.Clamp(throttle / 1.2f - 50, -50, 50), 0);
        joysticRight.transform.localPosition = new Vector3(Mathf.Clamp(roll * 100, -50, 50), Mathf.Clamp(pitch * 100, -50, 50), 0);
    }
    private void acroRotation()
    {
        if (transform.position.y > max_height)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            // Force along local Z; for example, throttle 90 gives a force of 1.
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, throttle/90);
        }
        transform.Rotate(pitch * -3, roll * -3, yaw * 3);
        for (int i = 0; i < 4; i++)
        {
            propellers[i].transform.Rotate(0, 0, -40);
        }
    }
    private void hrznRotation()
    {
        // This is the error between the stick-set tilt (up to ±40 degrees at stick ±1) and the
        // measured euler angle. Adding 360 below -180 handles wraparound: a target of 0 with a
        // reading of 350 gives -350, which is corrected to 10.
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

        // Each physics step turns the body by a fifth of the error.
        transform.Rotate((float)targetPitch * -0.2f, (float)targetRoll * -0.2f, yaw * 2);

        if (transform.position.y > max_height)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, throttle/90);
        }

        for (int i = 0; i < 4; i++)
        {
            propellers[i].transform.Rotate(0, 0, -40);
        }
    }
    private void updateTimer(float inputTime)
    {
        // For example, 125.7 s gives minutes 2 and seconds 5, shown as 02:05; minutes past 99
        // simply widen the text.
        float minutes = Mathf.Floor(inputTime / 60);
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
