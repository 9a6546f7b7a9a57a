using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A place to take cover: inside is where one stands hidden, outside where one steps out to fire.
/// </summary>
public class Cover : MonoBehaviour
{
    public Transform inside;
    public Transform outside;

    public List<Destructible> GetDestructibles()
    {
        return GetComponentsInChildren<Destructible>().ToList();
    }
}
