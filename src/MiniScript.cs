using System;
using UnityEngine;

/// <summary>
/// A small timed behaviour: after Charge it runs its action every frame and ends after its time,
/// or earlier when stopWhen says so, with its end action.
/// </summary>
public class MiniScript : MonoBehaviour
{
    public float time;
    public float elapsed;
    private Func<MiniScript, bool> _stopWhen;
    private Action<MiniScript> _onUpdate;
    private Action<MiniScript> _onEnd;

    public float progress
    {
        get { return elapsed / time; }
    }

    public void Charge(float time, Action<MiniScript> onStart, Func<MiniScript, bool> stopWhen, Action<MiniScript> onUpdate, Action<MiniScript> onEnd)
    {
        this.time = time;
        elapsed = 0;
        _stopWhen = stopWhen;
        _onUpdate = onUpdate;
        _onEnd = onEnd;
        if (onStart != null) onStart(this);
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        if (_onUpdate != null) _onUpdate(this);
        if (elapsed >= time || (_stopWhen != null && _stopWhen(this)))
        {
            if (_onEnd != null) _onEnd(this);
            Destroy(this);
        }
    }
}
