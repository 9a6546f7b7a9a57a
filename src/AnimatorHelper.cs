/*
 * Wraps an Animator so callers read and set the weight of layer 1 through a property; the base
 * layer index is 0.
 */
using UnityEngine;

/// <summary>
/// The layers of a character's animator.
/// </summary>
public class AnimatorHelper
{
    public readonly int baseLayerIndex = 0;
    private readonly Animator _animator;

    public AnimatorHelper(Animator animator)
    {
        _animator = animator;
    }

    public float secondLayerWeight
    {
        get { return _animator.GetLayerWeight(1); }
        set { _animator.SetLayerWeight(1, value); }
    }
}
