using System.Linq;
using UnityEngine;

/// <summary>
/// A destructible made of elements, its children, which are deactivated as they are destroyed.
/// </summary>
public class DestructibleObject : Destructible
{
    public Vector3 GetRemainingElementsCenter()
    {
        var remaining = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
        return remaining.Count == 0 ? center : Util.VectorsAverage(remaining, t => t.position);
    }
}
