using UnityEngine;

public static class UIUtil
{
    /// <summary>
    /// The colour as a GUI text colour tag, such as [ff0000] for red.
    /// </summary>
    public static string ToNGUIString(Color color)
    {
        return string.Format("[{0:x2}{1:x2}{2:x2}]", Mathf.RoundToInt(color.r * 255), Mathf.RoundToInt(color.g * 255), Mathf.RoundToInt(color.b * 255));
    }
}
