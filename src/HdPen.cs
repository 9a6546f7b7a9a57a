using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// An area where characters of its type stay, with room for capacity of them, linked by
/// connectors to the pens they may go on to.
/// </summary>
public class HdPen : MonoBehaviour
{
    public enum eType { Fly, Ground }

    public eType Type;
    public bool IsPatrol;
    public int capacity = 1;
    public Vector3 size = new Vector3(4, 2, 4);
    public List<HdPen> connectors = new List<HdPen>();
    private readonly List<Character> _characters = new List<Character>();

    /// <summary>
    /// A random point of the pen's vertical middle plane.
    /// </summary>
    public Vector3 GetRandomXYPositionInPen()
    {
        return transform.position + transform.rotation * new Vector3(Util.PlusMinus(size.x / 2), Util.PlusMinus(size.y / 2), 0);
    }

    public bool HasRoom()
    {
        return _characters.Count < capacity;
    }

    public bool HasFreeConnectors()
    {
        return connectors.Any(p => p.HasRoom());
    }

    public MonoBehaviour GetRandomConnector()
    {
        return connectors.Where(p => p.HasRoom()).DefaultIfEmpty(null).RandomFrom();
    }

    public void AddCharacterToFlyPen(Character character)
    {
        _characters.Add(character);
    }

    public void RemoveCharacter(Character character)
    {
        _characters.Remove(character);
    }
}
