/*
 * Builds uGUI elements from code with a shared ink, panel and accent color, and picks between
 * Russian and English text.
 */
using UnityEngine;
using UnityEngine.UI;

internal static class SimulatorUi
{
    internal static readonly Color Ink = new Color32(38, 42, 44, 255);
    internal static readonly Color Panel = new Color32(232, 232, 232, 255);
    internal static readonly Color Blue = new Color32(76, 101, 193, 255);

    internal static RectTransform Rect(Transform parent, string name, Vector2 min, Vector2 max,
        Vector2 offsetMin, Vector2 offsetMax, Vector2? pivot = null)
    {
        var result = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        // worldPositionStays false makes the anchors and offsets apply in the parent's space; the
        // pivot defaults to the centre.
        result.SetParent(parent, false);
        result.pivot = pivot ?? new Vector2(0.5f, 0.5f);
        result.anchorMin = min;
        result.anchorMax = max;
        result.offsetMin = offsetMin;
        result.offsetMax = offsetMax;
        return result;
    }

    internal static Image Background(RectTransform rect, Color color, bool blocksInput = false, Sprite sprite = null)
    {
        Image result = rect.gameObject.AddComponent<Image>();
        result.color = color;
        result.sprite = sprite;
        // Background images ignore raycasts unless blocksInput is set, so they don't catch clicks
        // meant for elements behind them.
        result.raycastTarget = blocksInput;
        return result;
    }

    internal static Text Label(RectTransform rect, Font font, string value, int size, TextAnchor alignment)
    {
        Text result = rect.gameObject.AddComponent<Text>();
        result.font = font;
        result.color = Ink;
        result.text = value;
        result.fontSize = size;
        result.alignment = alignment;
        result.raycastTarget = false;
        return result;
    }

    /// <summary>
    /// Language 1 returns the English text; any other value returns the Russian one.
    /// </summary>
    internal static string Localize(string russian, string english) => TextTranslator.Language == 1 ? english : russian;
}
