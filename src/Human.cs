using UnityEngine;

/// <summary>
/// The player: a character in a PlayerCover, hidden in it while covered.
/// </summary>
public class Human : Character
{
    public PlayerCover cover;
    public bool covered = true;

    public Human(GameObject gameObject, LODObject characterPoolObject) : base(gameObject, characterPoolObject)
    {
    }

    public bool IsInCoverAny()
    {
        return cover != null;
    }

    public bool IsCoveredIn()
    {
        return cover != null && covered;
    }

    public Cover GetCover()
    {
        return cover;
    }
}
