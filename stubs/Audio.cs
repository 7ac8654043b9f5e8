// Stand-in for XNA 3.1's XACT audio (Microsoft.Xna.Framework.Audio): plays nothing, but cues keep their play state and categories their volume.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }

    public class AudioCategory
    {
        /// <summary>The volume last set, from 0 to 1. XACT starts every category at full volume.</summary>
        public float Volume { get; private set; } = 1.0f;

        public void SetVolume(float volume) { Volume = volume; }
    }

    public class AudioEngine
    {
        readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        /// <summary>The settings file is not read: nothing is played.</summary>
        public AudioEngine(string settingsFile) { }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category))
                categories[name] = category = new AudioCategory();
            return category;
        }

        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { }

        public Cue GetCue(string name) { return new Cue(name); }
    }

    public class Cue
    {
        internal Cue(string name) { Name = name; }

        public string Name { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }

        public void Play() { IsPlaying = true; }

        /// <summary>A paused cue is not playing until it resumes.</summary>
        public void Pause()
        {
            if (IsPlaying)
            {
                IsPlaying = false;
                IsPaused = true;
            }
        }

        public void Resume()
        {
            if (IsPaused)
            {
                IsPaused = false;
                IsPlaying = true;
            }
        }

        public void Stop(AudioStopOptions options)
        {
            IsPlaying = false;
            IsPaused = false;
            IsStopped = true;
        }
    }
}
