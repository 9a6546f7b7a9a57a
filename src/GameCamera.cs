using UnityEngine;

/// <summary>
/// The player's camera: its pitch limits for each zoom level, and the flinches and shakes that
/// hits and blasts give it.
/// </summary>
public class GameCamera
{
    public float[] minPitchAngle = { -45, -40 };
    public float[] maxPitchAngle = { 30, 35 };
    public Vector3 position;
    private Vector3 _flinch;
    private float _flinchStart, _flinchEnd;
    private float _shakeAmplitude, _shakeFrequency, _shakeDecay, _shakeStart, _shakeEnd;

    public void Flinch(float duration, Vector3 angles)
    {
        _flinch = angles;
        _flinchStart = Time.time;
        _flinchEnd = Time.time + duration;
    }

    public void Shake(float duration, float amplitude, float frequency, float decay)
    {
        _shakeAmplitude = amplitude;
        _shakeFrequency = frequency;
        _shakeDecay = decay;
        _shakeStart = Time.time;
        _shakeEnd = Time.time + duration;
    }

    /// <summary>
    /// A blast shakes the camera less the further it is.
    /// </summary>
    public void OnExplosion(Vector3 at, float strength)
    {
        Shake(0.3f, 0.1f * strength / (1 + Vector3.Distance(at, position) / 10), 20, 3);
    }

    /// <summary>
    /// The angles that the flinch and the shake add to the camera now.
    /// </summary>
    public Vector3 Offset()
    {
        var offset = Vector3.zero;
        if (Time.time < _flinchEnd) offset += _flinch * (1 - (Time.time - _flinchStart) / (_flinchEnd - _flinchStart));
        if (Time.time < _shakeEnd)
        {
            var t = Time.time - _shakeStart;
            offset += Vector3.one * (_shakeAmplitude * (float)System.Math.Exp(-_shakeDecay * t) * Mathf.Sin(2 * Mathf.PI * _shakeFrequency * t) * Mathf.Rad2Deg);
        }
        return offset;
    }
}
