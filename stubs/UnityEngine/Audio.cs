// Stand-in for the Unity engine (UnityEngine): audio sources, clips, reverb, mixers and the DSP clock, with only the members the game calls. No sound is made.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static class AudioSettings
    {
        /// <summary>
        /// Unity's dspTime is the audio system's own clock; here it is the real-time clock, so
        /// scheduled starts and ends are measured against Time.realtimeSinceStartup.
        /// </summary>
        public static double dspTime => Time.realtimeSinceStartup;
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }

        [SerializeField] float m_Length;

        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        AudioClip currentClip;
        bool playing, paused;
        double startDsp, endDsp = double.PositiveInfinity;
        float position, currentVolume = 1f;

        public AudioClip clip
        {
            get => currentClip;
            set
            {
                if (ReferenceEquals(value, currentClip))
                    return;
                Stop();
                currentClip = value;
            }
        }

        public float volume { get => currentVolume; set => currentVolume = Math.Clamp(value, 0f, 1f); }

        public int priority { get; set; } = 128;

        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float ClipLength => currentClip == null ? 0f : currentClip.length;

        void Refresh()
        {
            if (!playing)
                return;
            double now = AudioSettings.dspTime;
            if (now >= endDsp || now - startDsp > ClipLength)
            {
                playing = false;
                position = 0f;
                endDsp = double.PositiveInfinity;
            }
        }

        public bool isPlaying
        {
            get
            {
                Refresh();
                return playing;
            }
        }

        public float time
        {
            get
            {
                Refresh();
                if (!playing)
                    return position;
                double elapsed = AudioSettings.dspTime - startDsp;
                return (float)Math.Clamp(elapsed, 0.0, ClipLength);
            }
            set
            {
                float t = Math.Clamp(value, 0f, ClipLength);
                Refresh();
                if (playing && AudioSettings.dspTime >= startDsp)
                    startDsp = AudioSettings.dspTime - t;
                else
                    position = t;
            }
        }

        public void Play()
        {
            if (currentClip == null)
                return;
            float from = paused ? position : (playing ? 0f : position);
            startDsp = AudioSettings.dspTime - from;
            endDsp = double.PositiveInfinity;
            playing = true;
            paused = false;
        }

        public void PlayScheduled(double time)
        {
            if (currentClip == null)
                return;
            startDsp = Math.Max(time, AudioSettings.dspTime) - position;
            endDsp = double.PositiveInfinity;
            playing = true;
            paused = false;
        }

        public void SetScheduledEndTime(double time)
        {
            if (playing)
                endDsp = time;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            position = time;
            playing = false;
            paused = true;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            position = 0f;
            endDsp = double.PositiveInfinity;
        }
    }

    public sealed class AudioReverbFilter : Behaviour
    {
        public float dryLevel { get; set; }
        public float room { get; set; } = -1000f;
        public float roomHF { get; set; } = -100f;
        public float roomLF { get; set; }
        public float decayTime { get; set; } = 1.49f;
        public float decayHFRatio { get; set; } = 0.83f;
        public float reflectionsLevel { get; set; } = -2602f;
        public float reflectionsDelay { get; set; }
        public float reverbLevel { get; set; } = 200f;
        public float reverbDelay { get; set; } = 0.011f;
        public float hfReference { get; set; } = 5000f;
        public float lfReference { get; set; } = 250f;
        public float diffusion { get; set; } = 100f;
        public float density { get; set; } = 100f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        internal AudioMixer() { }

        /// <summary>
        /// SetFloat accepts any name and returns true, while Unity returns false and changes
        /// nothing for a parameter the mixer does not expose; GetFloat likewise knows only values
        /// set here, not the mixer's own.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup() { }
    }
}
