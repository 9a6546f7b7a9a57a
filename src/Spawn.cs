using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where an enemy comes in, and the waypoints it passes first.
/// </summary>
public class Spawn : MonoBehaviour
{
    public List<Vector3> waypoints = new List<Vector3>();
}
