using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller settings panel. Keeps three calibrations: the recorded one (shown), the applied one
/// (SimulatorSettings.Calibration) and the saved one. Apply and save follow the same two-step rule
/// as audio.
/// </summary>
public class ControllerCalibrate : MonoBehaviour
{
    [SerializeField] private Text[] channelTexts;
    [SerializeField] private Text calibrateLabel;
    [SerializeField] private Button applyButton;
    [SerializeField] private Button saveButton;

    private ControllerCalibration recorded;
    private ControllerCalibration saved;
    private bool calibrating;
    // Крайние значения каналов за текущий прогон калибровки.
    private readonly float[] runMin = new float[ControllerCalibration.AxisNames.Length];
    private readonly float[] runMax = new float[ControllerCalibration.AxisNames.Length];

    private void Awake()
    {
        saved = ControllerCalibration.Load();
        recorded = SimulatorSettings.Calibration.Copy();
        RefreshButtons();
    }

    private void Update()
    {
        if (calibrating)
            RecordSticks();
        // Raw value, then what a drone reads now through the applied calibration.
        for (int i = 0; i < channelTexts.Length; i++)
        {
            string text = ChannelName(i) + ": " + Format(Input.GetAxis(ControllerCalibration.AxisNames[i])) +
                " → " + Format(SimulatorSettings.Calibration.ReadAxis(i));
            if (calibrating)
                text += "  [" + Format(runMin[i]) + " … " + Format(runMax[i]) + "]";
            channelTexts[i].text = text;
        }
        // Обновляется каждый кадр, чтобы смена языка сразу отражалась на кнопке.
        calibrateLabel.text = calibrating
            ? SimulatorUi.Localize("Готово", "Done")
            : SimulatorUi.Localize("Калибровать", "Calibrate");
    }

    /// <summary>
    /// Starts a run, or ends it and keeps the recorded range of every channel that moved.
    /// </summary>
    public void ToggleCalibration()
    {
        if (!calibrating)
        {
            for (int i = 0; i < runMin.Length; i++)
            {
                runMin[i] = float.MaxValue;
                runMax[i] = float.MinValue;
            }
            calibrating = true;
            RecordSticks();
        }
        else
        {
            RecordSticks();
            calibrating = false;
            for (int i = 0; i < runMin.Length; i++)
            {
                // A channel that did not move keeps its previous range.
                if (runMin[i] < runMax[i])
                {
                    recorded.min[i] = runMin[i];
                    recorded.max[i] = runMax[i];
                }
            }
        }
        RefreshButtons();
    }

    public void ApplyCalibration()
    {
        SimulatorSettings.Calibration = recorded.Copy();
        RefreshButtons();
    }

    public void SaveCalibration()
    {
        // Repeats the Save button rule, so calls made while the button is disabled do nothing.
        if (HasUnapplied() || !HasUnsaved()) return;
        SimulatorSettings.Calibration.Save();
        saved = SimulatorSettings.Calibration.Copy();
        RefreshButtons();
    }

    /// <summary>
    /// Ends a run and returns both the live and the shown calibration to the saved one.
    /// </summary>
    public void DiscardUnsaved()
    {
        calibrating = false;
        SimulatorSettings.Calibration = saved.Copy();
        recorded = saved.Copy();
        RefreshButtons();
    }

    private void RecordSticks()
    {
        for (int i = 0; i < runMin.Length; i++)
        {
            float raw = Input.GetAxis(ControllerCalibration.AxisNames[i]);
            runMin[i] = Mathf.Min(runMin[i], raw);
            runMax[i] = Mathf.Max(runMax[i], raw);
        }
    }

    private bool HasUnapplied() => !recorded.Matches(SimulatorSettings.Calibration);

    private bool HasUnsaved() => !SimulatorSettings.Calibration.Matches(saved);

    private void RefreshButtons()
    {
        bool hasUnapplied = HasUnapplied();
        applyButton.interactable = hasUnapplied;
        saveButton.interactable = !hasUnapplied && HasUnsaved();
    }

    private static string ChannelName(int channel)
    {
        switch (channel)
        {
            case 0: return SimulatorUi.Localize("Газ", "Throttle");
            case 1: return SimulatorUi.Localize("Рыскание", "Yaw");
            case 2: return SimulatorUi.Localize("Тангаж", "Pitch");
            default: return SimulatorUi.Localize("Крен", "Roll");
        }
    }

    private static string Format(float value) => value.ToString("0.00", CultureInfo.InvariantCulture);
}
