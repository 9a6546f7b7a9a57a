using UnityEngine;

/// <summary>
/// The component on a character's root object: it ties the object to its Character and passes
/// the engine's controller hits on to it.
/// </summary>
public class LODObject : MonoBehaviour
{
    public Character character;

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (character != null) character.OnControllerColliderHit(hit);
    }
}
