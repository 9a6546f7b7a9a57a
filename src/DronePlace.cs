using UnityEngine;

/// <summary>
/// A place for a drone to hover; one that canBeFirst is where it goes first.
/// </summary>
public class DronePlace : MonoBehaviour
{
    public bool canBeFirst;
}
