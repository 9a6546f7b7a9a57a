// Stand-in for the sound library: only the members the game calls; it plays nothing and logs what was played.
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
        bool isPlaying { get; }
    }

    public class SoundManager
    {
        public readonly List<string> played = new List<string>();

        private SoundManager()
        {
        }

        public static SoundManager Instance { get; } = new SoundManager();

        public ISoundEffect GetEffect(string name) => string.IsNullOrEmpty(name) ? null : new SoundEffect(this, name);

        private sealed class SoundEffect : ISoundEffect
        {
            private readonly SoundManager manager;
            private readonly string name;

            public SoundEffect(SoundManager manager, string name)
            {
                this.manager = manager;
                this.name = name;
            }

            public ISoundEffectInstance SpawnInstance() => new SoundEffectInstance(manager, name);

            public void Play(Vector3 position) => manager.played.Add(name + "@" + position);

            public void Dispose()
            {
            }
        }

        private sealed class SoundEffectInstance : ISoundEffectInstance
        {
            private readonly SoundManager manager;
            private readonly string name;

            public SoundEffectInstance(SoundManager manager, string name)
            {
                this.manager = manager;
                this.name = name;
            }

            public Vector3 position { get; set; }
            public bool isPlaying { get; private set; }

            public void Play()
            {
                isPlaying = true;
                manager.played.Add(name);
            }

            public void Stop() => isPlaying = false;

            public void Dispose() => Stop();
        }
    }
}
