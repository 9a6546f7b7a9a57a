// Stand-in for the sound library: only the members the game calls; it plays nothing and logs what was played and stopped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Glu.SoundManager
{
    public interface ISoundEffect : IDisposable
    {
        ISoundEffectInstance SpawnInstance();
        void Play(Vector3 position);
    }

    public interface ISoundEffectInstance : IDisposable
    {
        void Play();
        void Stop();
        Vector3 position { get; set; }
    }

    public class SoundManager
    {
        public readonly List<string> played = new List<string>();

        private SoundManager()
        {
        }

        public static SoundManager Instance { get; } = new SoundManager();

        public ISoundEffect GetEffect(string name) => string.IsNullOrEmpty(name) ? null : new SoundEffect(this, name);

        private sealed class SoundEffect(SoundManager manager, string name) : ISoundEffect
        {
            public ISoundEffectInstance SpawnInstance() => new SoundEffectInstance(manager, name);
            public void Play(Vector3 position) => manager.played.Add(name + "@" + position);

            public void Dispose()
            {
            }
        }

        private sealed class SoundEffectInstance(SoundManager manager, string name) : ISoundEffectInstance
        {
            public Vector3 position { get; set; }
            public void Play() => manager.played.Add(name);
            public void Stop() => manager.played.Add(name + " stopped");

            public void Dispose()
            {
            }
        }
    }
}
