using UnityEngine;

/// <summary>
/// The player's cover: from it the player can aim between the yaw limits around the direction
/// angleConstraintDirection turns outside's forward to.
/// </summary>
public class PlayerCover : Cover
{
    public float angleConstraintDirection;
    public float minAngleY = -60;
    public float maxAngleY = 60;

    /// <summary>
    /// The yaw limits; mirrored gives them for aiming from the other side of the cover.
    /// </summary>
    public Vector2 GetAngleYConstraints(bool mirrored = false)
    {
        return mirrored ? new Vector2(-maxAngleY, -minAngleY) : new Vector2(minAngleY, maxAngleY);
    }
}
