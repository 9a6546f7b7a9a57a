using UnityEngine;

/// <summary>
/// A place on the scene for the walking robot to fire from.
/// </summary>
public class ChickenPlace : MonoBehaviour
{
}
