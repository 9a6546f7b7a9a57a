using UnityEngine;

/// <summary>
/// A part of a cover that fire can wear away.
/// </summary>
public class Destructible : MonoBehaviour
{
    public Vector3 center
    {
        get
        {
            var collider = GetComponent<Collider>();
            return collider != null ? collider.bounds.center : transform.position;
        }
    }
}
