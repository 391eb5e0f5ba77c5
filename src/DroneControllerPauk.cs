/*
 * Flies a simulated drone from calibrated stick axes. Update reads the axes into throttle, roll,
 * pitch and yaw. It also handles the key commands, the stick gesture that arms and disarms, the
 * HUD texts, camera switching, the height warning, the crash fade and scene reload, and cable
 * movement. FixedUpdate runs only while armed and hands control to levelRotation (mode 0) or
 * stabRotation (mode 1). Both turn the body by attitude error and push it along its local z axis
 * with thrust from the shared PID height loop. targetHeight, targetPosition and lockPosition carry
 * the hold targets between frames.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DroneControllerPauk : MonoBehaviour
{
    public float pitch;//Наклон по оси OZ
    public float roll;//Наклон по оси OX
    public float yaw;//Поворот по оси OY
    public float throttle;//Газ мотора

    public int maxHeight;//Максимальная высота для симулятора

    public int flightMode;//Режим полёта(0 - ALTHOLD, 1 - POSHOLD)

    public int activeCamera;//Активная камера

    public float targetHeight;//Целевая высота. В основе для ALTHOLD и POSHOLD
    public float startHeight;//Стартовая высота
    public float levelThrottle; //Значение для ALTHOLD
    public float speedCalculateTime;
    public float startFlightTime;

    public float speed;
    private float breakTime;
    private float armTime;
    /// <summary>
    /// stabRotation only raises this from 0 or 1, so it stays in the range 0 to 2. It goes back to
    /// 0 whenever roll or pitch leaves the centre band.
    /// </summary>
    private byte lockPosition;//0 - означает, что осуществляем переход из активного в нейтральное. 1 - осуществляем переход в спокойный. 2 - Спокойный
    private float targetRoll;//На сколько нужно повернуть дрон для быстрой остановки по оси ОХ
    private float targetPitch;//На сколько нужно повернуть дрон для быстрой остановки по оси ОY

    public bool isArm;//Включен ли дрон
    public bool freeze;//Если true, то заморожекние ввода

    [SerializeField]
    private Vector3 droneRotation;//Углы эйлера дрона
    [SerializeField]
    private Vector3 startPosition;

    /// <summary>
    /// Index 0 holds world x and index 1 holds world z.
    /// </summary>
    private float[] targetPosition = new float[2];//Координаты, куда летит дрон
    /// <summary>
    /// The horizontal position at the last speed sample in Update.
    /// </summary>
    private float[] oldPosition = new float[2];
    [SerializeField]
    public GameObject[] cameras;//Массив камер дрона
    [SerializeField]
    public GameObject[] propellers;//Массив пропеллеров дрона
    [SerializeField]
    public GameObject[] tools;//Массив инструментов под камерой
    [SerializeField]
    public GameObject[] camerasInstruments; //Массив приборов соответсвующих камер
    [SerializeField]
    public GameObject accelerometr;//Обьект акселерометра
    [SerializeField]
    public GameObject targetPointObject;//Точечка показывающая целевую позицию
    [SerializeField]
    public GameObject fire;//Обьект пожара
    [SerializeField]
    public GameObject cableDetector;//Обьект, отвечающий за обнаружения дрона на проводе
    [SerializeField]
    public GameObject joysticLeft;//Обьект левого стика джойстика
    [SerializeField]
    public GameObject joysticRight;//Обьект правого стика джойстика
    [SerializeField]
    public GameObject emergencyHeight;//Обьект сообщения о превышении высоты
    [SerializeField]
    public GameObject blackScreen;//Обьект экрана который чернеет
    [SerializeField]
    public GameObject notification;//Обьект уведомлений
    [SerializeField]
    public GameObject failedText;

    [SerializeField]
    private Text flightModeText;// Текст в котором указываем режим полета
    [SerializeField]
    private Text heightText;//Актуальная высота
    [SerializeField]
    private Text speedText;//Скорость полёта
    [SerializeField]
    private Text flightTime;//Время полёта

    //Переменные под настройки ПИДов
    [SerializeField]
    private float[] heightPID = new float[6];
    [SerializeField]
    private float[] xPID = new float[6];
    [SerializeField]
    private float[] yPID = new float[6];

    private float effectsVolume;
    private float musicVolume;
    private DroneCameraSwitcher cameraSwitcher;

    // Start is called before the first frame update
    void Start()
    {
        // These lookups run before failedText and blackScreen are deactivated below.
        // GameObject.Find returns only active objects, so this order matters.
        blackScreen = GameObject.Find("Black Panel");
        notification = GameObject.Find("Notification");
        failedText = GameObject.Find("Fail text");
        cameraSwitcher = new DroneCameraSwitcher(cameras);

        // Passing a lambda lets DroneSound read the current isArm each time it asks, not the value
        // at startup.
        DroneSound.Attach(gameObject, () => isArm, fire);

        failedText.SetActive(false);
        blackScreen.SetActive(false);
        // The ceiling's y is cut to an int, so a ceiling at 12.7 gives a maxHeight of 12.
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
        // A nonzero ConfigIndex picks a tool and its instrument camera, which takes over camera
        // slot 0. For example, 2 turns on tools[1] and puts camerasInstruments[1] in cameras[0]. A
        // value of 0 leaves the default camera.
        if (PlayerPrefs.GetInt("ConfigIndex", 0) != 0)
        {
            tools[PlayerPrefs.GetInt("ConfigIndex", 0) - 1].SetActive(true);
            cameras[0].SetActive(false);
            cameras[0] = camerasInstruments[PlayerPrefs.GetInt("ConfigIndex", 0) - 1];
        }
    }

    private void FixedUpdate()
    {
        // Euler angles come back in the range 0 to 360. Both attitude routines have to wrap them
        // before using them as signed errors.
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
            // The first four propellers spin at -30 degrees per physics step and the rest at +30.
            // The loop expects at least eight entries.
            for (int i = 0; i < 8; i++)
            {
                if (i < 4)
                {
                    propellers[i].transform.Rotate(0, 0, -30f);
                }
                else
                {
                    propellers[i].transform.Rotate(0, 0, 30f);
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // The marker sits at the hold point but at the drone's current height. stabRotation reads
        // the marker's localPosition as the horizontal position error.
        targetPointObject.transform.position = new Vector3(targetPosition[0], transform.position.y, targetPosition[1]);
        if (!freeze)
        {
            // The axis is shifted and scaled into 0 to 120. A reading of 0 gives 60, the middle of
            // the height deadbands; -0.5 gives 0 and 0.5 gives 120.
            throttle = (SimulatorSettings.Calibration.ReadAxis(0) + 0.5f) * 120;
            roll = SimulatorSettings.Calibration.ReadAxis(3);
            pitch = SimulatorSettings.Calibration.ReadAxis(2);
            yaw = SimulatorSettings.Calibration.ReadAxis(1);
            
            // throttle/1.2 - 50 maps the 0 to 120 range onto the ±50 travel of the on-screen
            // stick.
            joysticLeft.transform.localPosition = new Vector3(Mathf.Clamp(yaw * 100, -50, 50),  Mathf.Clamp(throttle / 1.2f - 50, -50, 50), 0);
            joysticRight.transform.localPosition = new Vector3(Mathf.Clamp(roll * 100 , -50, 50), Mathf.Clamp(pitch * 100, -50, 50), 0);
        }
        // Position, rotation and Rigidbody velocity are reset; the arm state is kept.
        if (Input.GetKeyDown(KeyCode.R) & !fire.activeSelf)//Вернуться на дрон
        {
            transform.position = startPosition;
            // Rotation is reset to the fixed start attitude (-90, 90, 0), not to the scene's
            // starting rotation.
            transform.localEulerAngles = new Vector3(-90, 90, 0);
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
        if (Input.GetKeyDown(KeyCode.M))
        {
            // The mode toggles between 0 and 1. Each case re-captures the current height, and for
            // POSHOLD also the position, so the new mode holds where the drone is.
            flightMode++;
            if (flightMode == 2)
            {
                flightMode = 0;
            }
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
        }

        if (Input.GetKeyDown(KeyCode.T) & !fire.activeSelf & isArm)
        {
            isArm = false;
            GetComponent<AudioSource>().enabled = false;
        }

        // The arm gesture needs throttle under 10, yaw past ±0.4 and an almost still body. Holding
        // it for 3 s arms or disarms. For example, if the timer starts at t=10, the state changes
        // on the first frame with t ≥ 13.
        if (throttle < 10f & !fire.activeSelf)
        {
            if ((yaw > 0.4f || yaw < -0.4f) & GetComponent<Rigidbody>().velocity.magnitude < 0.05f)
            {
                if (yaw > 0.45f & !isArm)
                {
                    // An armTime of 0 means no gesture timer is running.
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else
                    {
                        if (Time.time - armTime >= 3f)
                        {
                            targetHeight = transform.position.y - 0.01f;
                            isArm = true;
                            // The flight timer starts only on the first arming, so later re-arming
                            // keeps counting from the first takeoff.
                            if (startFlightTime == 0) { startFlightTime = Time.time; }
                            GetComponent<AudioSource>().enabled = true;

                            armTime = 0;
                        }
                    }

                }
                else if (yaw < -0.045f & isArm)
                {
                    if (armTime == 0)
                    {
                        armTime = Time.time;
                    }
                    else
                    {
                        if (Time.time - armTime >= 3f)
                        {
                            isArm = false;
                            GetComponent<AudioSource>().enabled = false;

                            armTime = 0;

                        }
                    }
                }
                else
                {
                    armTime = 0;
                }
                // Zeroing yaw keeps the FixedUpdate steps before the next Update from turning the
                // drone with the gesture input.
                yaw = 0;

            }
            else { armTime = 0; }
        }
        else
        {
            // Any break in the gesture clears the timer, so the 3 s hold has to be unbroken.
            if (armTime != 0)
            {
                armTime = 0;
            }
        }

        float flightHeight = transform.position.y - startHeight;
        if (flightHeight >= 0)
        {
            // The digits are floored, not rounded. A height of 3.76 shows "3.7m", and below the
            // start -0.25 shows "-0.2m".
            heightText.text = Mathf.Floor(flightHeight) + "." + Mathf.Floor((flightHeight - Mathf.Floor(flightHeight)) * 10) + "m";
        }
        else
        {
            flightHeight = -flightHeight;
            heightText.text = "-" + Mathf.Floor(flightHeight) + "." + Mathf.Floor((flightHeight - Mathf.Floor(flightHeight)) * 10) + "m";
        }

        // The switcher can change activeCamera through the ref argument.
        cameraSwitcher.HandleInput(ref activeCamera);

        if (Time.time - speedCalculateTime > 0.2f)
        {
            // Horizontal distance since the last sample, divided by the 0.2 s sample interval.
            // Moving 0.3 units gives 1.5, shown as "1.5m/s".
            speed = Mathf.Pow(Mathf.Pow(transform.position.x - oldPosition[0], 2) + Mathf.Pow(transform.position.z - oldPosition[1], 2), 0.5f) / 0.2f;
            oldPosition[0] = transform.position.x;
            oldPosition[1] = transform.position.z;
            speedText.text = Mathf.Floor(speed) + "." + Mathf.Floor((speed - Mathf.Floor(speed)) * 10) + "m/s";
            speedCalculateTime = Time.time;
        }
        if (startFlightTime != 0)
        {
            UpdateTimer(Time.time - startFlightTime);
        }
        // With a ceiling at 12, the warning shows above 11 and hides again at or below 11.
        if (transform.position.y > maxHeight - 1)
        {
            emergencyHeight.SetActive(true);
        }
        else if (transform.position.y <= maxHeight - 1 & emergencyHeight.activeSelf)
        {
            emergencyHeight.SetActive(false);
        }
        // After a crash, the first frame records breakTime. After 4.2 s the black panel fades in
        // at 1.5 alpha per second, and at 5 s the current scene reloads. The 0.8 s fade adds about
        // 1.2 alpha, so the panel is fully black before the reload.
        if (fire.activeSelf)
        {
            if (breakTime == 0)
            {
                breakTime = Time.time;
            }
            else
            {
                if (Time.time - breakTime > 4.2)
                {
                    blackScreen.SetActive(true);
                    blackScreen.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp(blackScreen.GetComponent<Image>().color.a + Time.deltaTime * 1.5f, 0, 1));
                }
                if (Time.time - breakTime > 5f)
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                }
            }
        }

        // While the detector reports the drone on a cable and it is disarmed, the arrow keys move
        // it along its local y axis at 1 unit per second.
        if (cableDetector.GetComponent<CableTriggerController>().droneOnCable & !isArm)
        {
            if (Input.GetKey(KeyCode.UpArrow))
            {
                transform.Translate(new Vector3(0, 1 * Time.deltaTime, 0), Space.Self);
            }
            else if (Input.GetKey(KeyCode.DownArrow))
            {
                transform.Translate(new Vector3(0, -1 * Time.deltaTime, 0), Space.Self);
            }
            
        }
    }

    private void levelRotation()
    {
        // The stick asks for up to 40 degrees of tilt. With the angle at 350 and the stick
        // centred, the error is -350, which the wrap turns into +10.
        double targetZ = pitch * 40 - droneRotation[2];//Цель - желаемый наклон * чувствительность минус текущий наклон
        double targetX = roll * 40 - droneRotation[0];//Цель - желаемый наклон * чувствительность минус текущий наклон
        if (targetZ < -180)//Корректируем, чтобы поставленная цель всегда была в виде -180 - 180 для правильного уменьшения ошибки
        {
            targetZ += 360;
        }
        if (targetX < -180)
        {
            targetX += 360;
        }

        // Outside the 55 to 65 deadband the target height moves by (throttle/120 - 0.5)/20 per
        // step. Full throttle adds 0.025. The target is not pushed more than 1.5 units away from
        // the current height.
        if (throttle > 65f || throttle < 55f)
        {
            if (throttle > 60f & targetHeight - transform.position.y < 1.5f)
            {
                targetHeight += (throttle / 120 - 0.5f) / 20f;
            }
            else if (throttle < 60f & targetHeight - transform.position.y > -1.5f)
            {
                targetHeight += (throttle / 120 - 0.5f) / 20f;
            }
        }
        // Hover thrust starts at 20 plus the PID correction and is clamped to 0 to 120. It is then
        // applied along local z at twice that value, but only while the drone is at or below
        // maxHeight.
        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);
        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, levelThrottle * 2f);
        }
        // Each physics step turns the body by -0.2 times the error, so an error of 10 degrees
        // gives a 2 degree correction.
        transform.Rotate((float)targetZ * -0.2f, (float)targetX * -0.2f, yaw);
        // Volume goes from 0.4 at zero thrust to 1.0 at full thrust, scaled by the effects
        // setting.
        gameObject.GetComponent<AudioSource>().volume = (0.4f + levelThrottle / 200) * effectsVolume;
    }
    private void stabRotation()
    {
        // POSHOLD uses a wider throttle deadband, from 50 to 70.
        if (throttle > 70f || throttle < 50f)
        {
            if (throttle > 60f & targetHeight - transform.position.y < 1.5f)
            {
                targetHeight += (throttle / 120 - 0.5f) / 20f;
            }
            else if (throttle < 60f & targetHeight - transform.position.y > -1.5f)
            {
                targetHeight += (throttle / 120 - 0.5f) / 20f;
            }
        }

        // Sticks within ±0.05 mean hold position. At lockPosition 0 the current spot is captured.
        // At 1 it is captured again each step until speed drops below 0.3. At 2 it stays fixed, so
        // the hold point is where the drone settles after coasting.
        if (roll < 0.05 & roll > -0.05 & pitch < 0.05 & pitch > -0.05)
        {
            if (lockPosition == 0 || (lockPosition == 1 & speed < 0.3f))
            {
                targetPosition[0] = transform.position.x;
                targetPosition[1] = transform.position.z;
                lockPosition++;
            }
            // This shifts the angles into -180 to 180 so the errors below have a sign.
            if (droneRotation[2] > 180)
            {
                droneRotation[2] -= 360;
            }
            if (droneRotation[0] > 180)
            {
                droneRotation[0] -= 360;
            }
            Debug.Log(targetPointObject.transform.localPosition.x);
            // The tilt targets are recomputed only while the marker offset ×100 is under 4 in
            // size. Otherwise the previous targetPitch and targetRoll stay. The integral is capped
            // at 2 and the output at ±50 degrees.
            if (Mathf.Abs((targetPointObject.transform.localPosition.y * 100)) < 4)
                targetPitch = Mathf.Clamp(PID(xPID, targetPointObject.transform.localPosition.y * 100, 2), -50, 50);
            if (Mathf.Abs((targetPointObject.transform.localPosition.x * -100)) < 4)
                targetRoll = Mathf.Clamp(PID(yPID, targetPointObject.transform.localPosition.x * -100, 2), -50, 50);
            double pitchError = targetPitch - droneRotation[2];
            double rollError = targetRoll - droneRotation[0];
            // Near the ground this levelling is skipped. It applies only once the drone is more
            // than 0.1 above its start height.
            if (transform.position.y > startHeight + 0.1f)//Убираем пропеллер стабилизации тока на земле. При полёте ограничение снимается
            {
                transform.Rotate((float)pitchError * -0.05f, (float)rollError * -0.05f, yaw);
            }

        }
        else
        {
            // Manual flying in POSHOLD uses half the levelRotation sensitivity and gain. Setting
            // lockPosition to 0 makes the next centred stick capture a new hold point.
            double targetZ = pitch * 20 - droneRotation[2];//Цель - желаемый наклон * чувствительность минус текущий наклон
            double targetX = roll * 20 - droneRotation[0];//Цель - желаемый наклон * чувствительность минус текущий наклон
            if (targetZ < -180)//Корректируем, чтобы поставленная цель всегда была в виде -180 - 180 для правильного уменьшения ошибки
            {
                targetZ += 360;
            }
            if (targetX < -180)
            {
                targetX += 360;
            }
            transform.Rotate((float)targetZ * -0.1f, (float)targetX * -0.1f, yaw);
            lockPosition = 0;
        }

        levelThrottle = 20 + PID(heightPID, targetHeight - transform.position.y);
        levelThrottle = Mathf.Clamp(levelThrottle, 0, 120);
        if (transform.position.y > maxHeight)
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, 0);
        }
        else
        {
            GetComponent<Rigidbody>().AddRelativeForce(0, 0, levelThrottle * 2f);
        }
        gameObject.GetComponent<AudioSource>().volume = ((0.4f + levelThrottle / 200)) * effectsVolume;
    }

    /// <summary>
    /// Array layout: [0] integral, [1] Kp, [2] Ki, [3] Kd, [4] previous error, [5] current error.
    /// The time step is fixed at 0.01. For example, with Kp=2, Ki=1, Kd=0.5, a previous error of 0
    /// and an error of 1, the output is 2 + 0.01 + 50 = 52.01. State stays in the array, so
    /// heightPID carries over across mode switches.
    /// </summary>
    private float PID(float[] pidSettings, float input, float maxI = 3f)
    {
        pidSettings[5] = input;
        pidSettings[0] = pidSettings[0] + pidSettings[5] * 0.01f * pidSettings[2];
        pidSettings[0] = Mathf.Clamp(pidSettings[0], -maxI, maxI);
        float output = pidSettings[5] * pidSettings[1] + pidSettings[0] + (pidSettings[5] - pidSettings[4]) / 0.01f * pidSettings[3];
        pidSettings[4] = pidSettings[5];
        return output;
    }

    private void UpdateTimer(float inputTime)
    {
        // Zero-padded mm:ss. For example, 125.7 s gives 2 minutes and 5 seconds, shown as "02:05".
        float minutes = Mathf.Floor(inputTime / 60);
        float seconds = Mathf.Floor(inputTime - minutes * 60);
        if (seconds >= 10)
        {
            if (minutes >= 10)
            {
                flightTime.text = minutes + ":" + seconds;
            }
            else
            {
                flightTime.text = "0" + minutes + ":" + seconds;
            }
        }
        else
        {
            if (minutes >= 10)
            {
                flightTime.text = minutes + ":0" + seconds;
            }
            else
            {
                flightTime.text = "0" + minutes + ":0" + seconds;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Hitting an object tagged Izolator shows its own message and sets the cable controller's
        // landExp to -200.
        if (collision.gameObject.tag == "Izolator")
        {
            notification.GetComponent<Text>().text = "Столкновение с изолятором\n-200exp";
            notification.SetActive(true);
            cableDetector.GetComponent<CableTriggerController>().landExp = -200;
        }
    }

    private void OnDrawGizmos()
    {
        // In the editor a small red sphere marks the Rigidbody's world centre of mass.
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(GetComponent<Rigidbody>().worldCenterOfMass, 0.02f);
    }
}
