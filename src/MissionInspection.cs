/*
 * Runs the cable-inspection mission as a step counter that Update advances: each step waits for
 * one condition on the drone, then calls updateText to show the next instruction. It reads the
 * drone's DroneControllerStrekoza and the CableTriggerController on its cable detector, and it
 * zeroes that controller's inspectedCable and landExp after using them so each reading counts
 * once. Experience comes from takeoff, each completed cable section and any landing bonus from the
 * controller. Step 5 pauses time, frees the cursor and fills in the results screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionInspection : MonoBehaviour
{
    /// <summary>
    /// Holds the highlighted cable section. It moves 60 units along -x after each completed section
    /// and must have at least 100 children for showCableMarkers.
    /// </summary>
    [SerializeField] public GameObject cableMarker;
    [SerializeField] public GameObject drone;
    [SerializeField] public GameObject endMissionMenu;
    [SerializeField] public GameObject notification;
    /// <summary>
    /// Steps run from 0 to 5: climb, land on the cable, inspect the first section, inspect four
    /// more, return and disarm, then show results.
    /// </summary>
    [SerializeField] private int missionStep = 0;
    [SerializeField] private int language = 0; // 0 - russian, else - english
    [SerializeField] private int experience = 0;
    /// <summary>
    /// Counts the sections finished during step 3. The fourth ends that step, so with step 2's
    /// section five sections are inspected in all.
    /// </summary>
    [SerializeField] private int inspectedCableCount = 0;
    [SerializeField] private Text missionText;
    [SerializeField] private Text timeText;
    [SerializeField] private Text expText;
    [SerializeField] private Text gradeText;
    [SerializeField] private bool takeoff = false;
    /// <summary>
    /// Time at which the return-landing conditions first held together, or 0 while they do not
    /// hold.
    /// </summary>
    private float landTime = 0;
    private float startTime;

    void Start()
    {
        // Step 5 sets timeScale to 0, so it is put back to 1 here for a new run.
        Time.timeScale = 1;
        startTime = Time.time;
        language = PlayerPrefs.GetInt("language", language);
        cableMarker.SetActive(true);
        updateText();
    }

    void Update()
    {
        switch (missionStep)
        {
            case 0:
                // The climb is measured from the drone's startHeight, so the drone must be more
                // than 11 m above where it began.
                if (drone.transform.position.y - drone.GetComponent<DroneControllerStrekoza>().startHeight > 11)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 1:
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().droneOnCable)
                {
                    missionStep++;
                    updateText();
                }
                break;

            case 2:
                // inspectedCable reaching exactly 100 marks a section as fully covered. It is
                // zeroed right after, so the next section starts from nothing.
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable == 100)
                {
                    missionStep++;
                    updateText();
                    drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable = 0;
                    SimulatorAudio.Play(SimulatorAudio.Sound.Progress, null);
                    experience += 400;
                    notification.GetComponent<Text>().text = "Проверка кабеля\n+400exp";
                    notification.SetActive(true);
                    // Step 2 moves the marker straight to the next section and shows its markers.
                    // Step 3 does the same except after its fourth section.
                    cableMarker.transform.position = new Vector3(cableMarker.transform.position.x - 60, cableMarker.transform.position.y, cableMarker.transform.position.z);
                    showCableMarkers();
                }
                break;

            case 3:
                if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable == 100)
                {
                    inspectedCableCount++;
                    drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().inspectedCable = 0;
                    SimulatorAudio.Play(SimulatorAudio.Sound.Progress, null);
                    experience += 400;
                    notification.GetComponent<Text>().text = "Проверка кабеля\n+400exp";
                    notification.SetActive(true);
                    // Worked total: step 2's section plus four here gives 5 × 400 = 2000 exp,
                    // before the 50 for takeoff and any landing bonus.
                    if (inspectedCableCount == 4)
                    {
                        missionStep++;
                        updateText();
                    }
                    else
                    {
                        cableMarker.transform.position = new Vector3(cableMarker.transform.position.x - 60, cableMarker.transform.position.y, cableMarker.transform.position.z);
                        showCableMarkers();
                    }
                }
                break;

            case 4:
                // The target copies the drone's own y, so the 0.3 m distance is measured only in
                // the horizontal plane. Height is checked separately as below -0.7.
                if (Vector3.Distance(drone.transform.position, new Vector3(-77.397f, drone.transform.position.y, 9.466f)) < 0.3f & drone.transform.position.y < -0.7f & !drone.GetComponent<DroneControllerStrekoza>().isArm)
                {
                    // Recorded on the first frame all three conditions hold and cleared when one
                    // fails, so the mission ends once they have held for 1 s.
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
                else { landTime = 0; }
                break;
        }

        // This runs every frame whatever the step. On the first frame the drone is above -0.7, the
        // same height step 4 treats as landed, it awards 50 exp once.
        if (!takeoff & drone.transform.position.y > -0.7f)
        {
            experience += 50;
            notification.GetComponent<Text>().text = "Взлёт\n+50exp";
            notification.SetActive(true);
            takeoff = true;
        }

        // Any non-zero landing bonus from the cable controller is added and then zeroed, so it
        // counts once however long it stays set.
        if (drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp != 0)
        {
            experience += drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp;
            drone.GetComponent<DroneControllerStrekoza>().cableDetector.GetComponent<CableTriggerController>().landExp = 0;
        }
    }

    /// <summary>
    /// Sets the first 100 children of cableMarker active; GetChild throws if there are fewer.
    /// </summary>
    private void showCableMarkers()
    {
        for (int i = 0; i < 100; i++)
        {
            cableMarker.transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    private void updateText()
    {
        switch (missionStep)
        {
            case 0:
                if (language == 0)
                {
                    missionText.text = "Запустите моторы и поднимитесь выше 11 метров.";
                }
                else
                {
                    missionText.text = "Turn on the engines and fly to a height of over 11 meters";
                }
                break;

            case 1:
                if (language == 0)
                {
                    missionText.text = "Найдите выделенный провод. Сядьте на него рядом с отмеченным участком.";
                }
                else
                {
                    missionText.text = "Pay attention to the dedicated cable, you need to land on it, but not on the highlighted part";
                }
                break;

            case 2:
                if (language == 0)
                {
                    missionText.text = "Остановите моторы и клавишами ↑ и ↓ пройдите вдоль всего отмеченного участка провода.";
                }
                else
                {
                    missionText.text = "Great! Now disconnect the screws and use the ↑ and ↓ keys to check the entire selected part of the cable";
                }
                break;

            case 3:
                if (language == 0)
                {
                    missionText.text = "Осмотрите оставшиеся участки провода.";
                }
                else
                {
                    missionText.text = "Good, now check the remaining cable runs";
                }
                break;

            case 4:
                if (language == 0)
                {
                    missionText.text = "Задание выполнено. Запустите моторы, аккуратно взлетите с провода и посадите дрон на площадку.";
                }
                else
                {
                    missionText.text = "Job done! Now let's return the drone to the launch pad. Start the propellers, carefully take off from the cable and land the drone on the launch pad";
                }
                break;

            case 5:
                // timeScale 0 pauses the simulation, and the cursor is unlocked so the results
                // menu can be used.
                Time.timeScale = 0f;
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                // Elapsed time is split into minutes, seconds and milliseconds. For example, 62.5
                // s gives mins 1, secs 2 and mlsecs 500, shown as 1:02.500 with the zero padding
                // below.
                var mins = (int)Mathf.Floor((Time.time - startTime) / 60);
                var secs = (int)Mathf.Floor(Time.time - startTime - mins * 60);
                var mlsecs = (int)Mathf.Floor((Time.time - startTime - mins * 60 - secs)*1000);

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

                    expText.text = "Набрано: " + experience.ToString() + "exp";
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

                    expText.text = "Dialed: " + experience.ToString() + "exp";
                    gradeText.text = "Grade: 10/10";
                }
                SimulatorAudio.ShowMissionResults(endMissionMenu);
                break;
        }
    }
}
