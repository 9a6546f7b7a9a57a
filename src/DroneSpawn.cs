using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A drone's spawn; the DronePlaces under it are where its drone hovers.
/// </summary>
public class DroneSpawn : Spawn
{
    public List<DronePlace> GetAllDronePlacesCopy()
    {
        return GetComponentsInChildren<DronePlace>().ToList();
    }
}
