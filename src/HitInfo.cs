using UnityEngine;

/// <summary>
/// A blow that struck an object at a point; it counts on a weak spot within weakSpotDistance.
/// </summary>
public class HitInfo : DamageInfo
{
    public GameObject hitObject;
    public Vector3 hitPoint;
    public float weakSpotDistance;
}
