using UnityEngine;

/// <summary>
/// Aiming lasers: a line from a barrel to the aim point.
/// </summary>
public static class Visual
{
    public class Laser
    {
        public Transform barrel;
        public LineRenderer renderer;
    }

    public static Laser CreateLaser(GameObject parent, Color color, bool visible)
    {
        var line = Util.SetParentAndReset(new GameObject("Laser"), parent).AddComponent<LineRenderer>();
        line.material.color = color;
        line.enabled = visible;
        return new Laser { barrel = parent.transform, renderer = line };
    }

    /// <summary>
    /// Shows the laser from its barrel to the point, fading in with progress, or hides it.
    /// </summary>
    public static void UpdateLaser(Laser laser, bool visible, float progress, Vector3 to)
    {
        laser.renderer.enabled = visible;
        if (!visible) return;
        laser.renderer.SetPosition(0, laser.barrel.position);
        laser.renderer.SetPosition(1, to);
        var color = laser.renderer.material.color;
        color.a = Mathf.Clamp01(progress);
        laser.renderer.material.color = color;
    }
}
