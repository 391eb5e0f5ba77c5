using UnityEngine;

/// <summary>
/// Raw range of each stick channel: 0 throttle, 1 yaw, 2 pitch, 3 roll. ReadAxis maps the range
/// onto -0.5..0.5, so with the default -1..1 a raw 0 reads as 0.
/// </summary>
internal sealed class ControllerCalibration
{
    internal static readonly string[] AxisNames = { "Throttle", "Yaw", "Pitch", "Roll" };

    internal readonly float[] min = { -1f, -1f, -1f, -1f };
    internal readonly float[] max = { 1f, 1f, 1f, 1f };

    /// <summary>
    /// A channel with no stored range, or an empty one, keeps -1..1.
    /// </summary>
    internal static ControllerCalibration Load()
    {
        ControllerCalibration result = new ControllerCalibration();
        for (int i = 0; i < AxisNames.Length; i++)
        {
            float low = PlayerPrefs.GetFloat("CalibrationMin" + i, -1f);
            float high = PlayerPrefs.GetFloat("CalibrationMax" + i, 1f);
            if (low < high)
            {
                result.min[i] = low;
                result.max[i] = high;
            }
        }
        return result;
    }

    internal void Save()
    {
        for (int i = 0; i < AxisNames.Length; i++)
        {
            PlayerPrefs.SetFloat("CalibrationMin" + i, min[i]);
            PlayerPrefs.SetFloat("CalibrationMax" + i, max[i]);
        }
        // Записываем на диск сразу, а не при выходе.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A raw value at min gives -0.5 and at max 0.5; values outside the range are clamped.
    /// </summary>
    internal float ReadAxis(int channel)
    {
        float raw = Input.GetAxis(AxisNames[channel]);
        return Mathf.Clamp((raw - min[channel]) / (max[channel] - min[channel]) - 0.5f, -0.5f, 0.5f);
    }

    internal ControllerCalibration Copy()
    {
        ControllerCalibration result = new ControllerCalibration();
        min.CopyTo(result.min, 0);
        max.CopyTo(result.max, 0);
        return result;
    }

    /// <summary>
    /// Differences under 1e-5 count as equal, like the audio panel's Vector3 comparison.
    /// </summary>
    internal bool Matches(ControllerCalibration other)
    {
        for (int i = 0; i < AxisNames.Length; i++)
        {
            if (Mathf.Abs(min[i] - other.min[i]) >= 1e-5f || Mathf.Abs(max[i] - other.max[i]) >= 1e-5f)
                return false;
        }
        return true;
    }
}
