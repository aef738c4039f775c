// A plain stand-in of the engine's audio, not the engine: nothing is heard. A source's time runs
// with the frames at its pitch, with only the members the project calls.
using System;
using System.Collections.Generic;
using NAudio.Wave;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }

        internal static AudioClip FromWav(string file)
        {
            using (var reader = new WaveFileReader(file))
            {
                return Create(System.IO.Path.GetFileNameWithoutExtension(file), (int)reader.SampleCount, reader.WaveFormat.Channels, reader.WaveFormat.SampleRate, false);
            }
        }
    }

    public static class AudioListener
    {
        public static bool pause;
    }

    /// <summary>
    /// Plays on from its time as the frames run, holds while the listener is paused unless it
    /// ignores that, and stops at the clip's end unless it loops.
    /// </summary>
    public class AudioSource : Component
    {
        static readonly List<AudioSource> sources = new List<AudioSource>();

        AudioClip _clip;
        float _volume = 1f;

        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public bool ignoreListenerPause;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public float time;

        public bool isPlaying { get; private set; }

        public AudioSource()
        {
            sources.Add(this);
        }

        public AudioClip clip
        {
            get { return _clip; }
            set { _clip = value; time = 0; }
        }

        public float volume
        {
            get { return _volume; }
            set { _volume = Mathf.Clamp01(value); }
        }

        public int timeSamples
        {
            get { return _clip ? (int)(time * _clip.frequency) : 0; }
        }

        public void Play()
        {
            isPlaying = _clip;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        internal static void AdvanceAll(float seconds)
        {
            foreach (var source in sources)
            {
                if (!source.isPlaying || (AudioListener.pause && !source.ignoreListenerPause))
                    continue;
                source.time += seconds * Math.Abs(source.pitch);
                if (source.time + StandIn.epsilon >= source._clip.length)
                {
                    if (source.loop)
                        source.time = Mathf.Repeat(source.time, source._clip.length);
                    else
                        source.Stop();
                }
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
