using System.Collections.Generic;
using Glu.SoundManager;
using UnityEngine;

/// <summary>
/// The scene's one-shot sounds, kept once loaded, and short light flashes.
/// </summary>
public class EffectsManager
{
    private readonly Dictionary<string, ISoundEffect> _sounds = new Dictionary<string, ISoundEffect>();

    public void PlayCachedSound(string name, Vector3 position)
    {
        ISoundEffect sound;
        if (!_sounds.TryGetValue(name, out sound)) _sounds[name] = sound = SoundManager.Instance.GetEffect(name);
        if (sound != null) sound.Play(position);
    }

    /// <summary>
    /// A flash of the colour at the position that follows the object and fades out in 0.2 s.
    /// </summary>
    public void ShowDynamicLightFlash(Vector3 position, GameObject follow, Color color)
    {
        var flash = Util.SetParent(Util.MoveTo(new GameObject("LightFlash"), position), follow);
        var flare = flash.AddComponent<LensFlare>();
        flare.color = color;
        flash.AddComponent<MiniScript>().Charge(0.2f, null, null, s => flare.brightness = 1 - s.progress, s => Object.Destroy(s.gameObject));
    }
}
