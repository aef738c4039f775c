/*
 * Fluent description of one playback request, built by AudioControllerBase.Play or serialized on a
 * timeline clip. Setters store values until Start. After that, volume, loop, pitch, mixer group
 * and callbacks are forwarded to the returned PlayingSound, while group, stream, intervals, pause
 * and duplicate settings are refused with a warning. Start looks up the group container, picks a
 * stream and passes this handler to AudioStream.Play, which reads its fields directly. On
 * completion AllowRestart resets the handler so that it can be started again.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
    /// <summary>
    /// Describes a sound to play: clips, group, volume, pitch and callbacks
    /// </summary>
    [Serializable]
    public sealed class AudioHandler
    {
        private const string log_prefix = "AudioController: ";

        [SerializeField]
        internal bool loop;

        [SerializeField]
        [AudioGroupIndex]
        internal int stream_group_id;

        /// <summary>
        /// Offset in seconds for single-clip playback; AudioStream wraps it by the clip length.
        /// </summary>
        internal float start_time;
        internal bool ignore_pause;
        internal AudioMixerGroup mixer_group;
        /// <summary>
        /// Pause in seconds before the clip at the same index; a missing entry means no pause.
        /// </summary>
        internal float[] intervals;

        /// <summary>
        /// Callbacks gathered before Start; each Start hands them to the stream and then clears
        /// them.
        /// </summary>
        private Action complete_action;

        internal AudioClip[] audio_clips;

        /// <summary>
        /// Stream set by Stream or Source; if there is none, Start takes one from the container.
        /// </summary>
        private AudioStream result_stream;
        /// <summary>
        /// Non-null while a started sound runs; isSoundStarted and every post-start setter depend
        /// on it.
        /// </summary>
        private PlayingSound playingSound;

        [Range(0f, 1f)]
        [SerializeField]
        internal float volume = 1f;

        [SerializeField]
        internal bool duplicates_allowed = true;

        internal float pitch = 1f;
        /// <summary>
        /// When false, a non-looping single clip gets no stop monitor, so the caller has to stop
        /// it.
        /// </summary>
        internal bool managed_call_stop = true;

        internal AudioHandler()
        {
        }

        internal AudioHandler(AudioClip[] clips)
        {
            audio_clips = clips;
        }

        /// <summary>
        /// Starts playback in the selected group
        /// </summary>
        public PlayingSound Start()
        {
            float duration = 0;
            float life_time = 0;

            // Appended to the callbacks so that finishing or skipping playback sets playingSound
            // to null and lets the handler start again.
            complete_action += AllowRestart;

            if (audio_clips == null || audio_clips.Length == 0)
            {
                if (complete_action != null)
                {
                    complete_action();
                }

                // Nothing plays: the callbacks have fired and the handler stays free to start again.
                complete_action = null;
                return new PlayingSound();
            }

            AudioStreamContainer container = AudioControllerBase.GetGroup(stream_group_id);
            if (container == null)
            {
                return playingSound = new PlayingSound();
            }

            // With duplicates off, any non-null clip whose name is already playing in the group
            // aborts the start: the callbacks fire as if playback had finished and nothing plays.
            if (!duplicates_allowed)
            {
                for (int i = 0; i < audio_clips.Length; i++)
                {
                    if (audio_clips[i] && container.IsSoundPlaying(audio_clips[i].name))
                    {
                        if (complete_action != null)
                        {
                            complete_action();
                        }

                        complete_action = null;
                        return new PlayingSound();
                    }
                }
            }

            // A solo group is released before the new sound is added to it.
            if (container.Solo)
            {
                container.Release();
            }

            if (result_stream == null)
            {
                result_stream = container.GetStream();
            }

            // For example, two 2 s clips at pitch 2 with intervals [0, 0.5] give 1 + 0 + dt + 1 +
            // 0.5 + dt, where dt is the frame's deltaTime. A null clip adds nothing and is logged.
            if (audio_clips.Length > 1)
            {
                for (int i = 0; i < audio_clips.Length; i++)
                {
                    float interval = 0;
                    if (intervals != null && intervals.Length > i)
                    {
                        interval = intervals[i];
                    }

                    if (audio_clips[i])
                    {
                        duration += audio_clips[i].length / Mathf.Abs(pitch) + interval + Time.deltaTime;
                    }
                    else
                    {
                        Debug.LogError(log_prefix + "Sound " + i + " is null");
                    }
                }

                result_stream.Play(audio_clips, complete_action, container, this);
            }
            else
            {
                result_stream.Play(audio_clips[0], complete_action, container, this);
                // A negative pitch counts by its absolute value for the duration; a null clip
                // gives 0.
                duration = audio_clips[0] ? audio_clips[0].length / Mathf.Abs(pitch) : 0;
            }

            // Adds one frame time of margin over the computed duration.
            life_time = duration + Time.deltaTime;
            playingSound = new PlayingSound(result_stream, life_time);
            // Clearing both leaves the callbacks with the started stream, so a later Start neither
            // reuses this stream nor fires them a second time.
            result_stream = null;
            complete_action = null;

            return playingSound;
        }

        internal void AllowRestart()
        {
            playingSound = null;
        }

        public bool isSoundStarted
        {
            get
            {
                return playingSound != null;
            }
        }

        public AudioHandler Group(int index)
        {
            if (CheckAllowSetBefore("Group"))
            {
                stream_group_id = index;
            }

            return this;
        }

        /// <summary>
        /// Negative values become 1, not 0.
        /// </summary>
        public AudioHandler Volume(float volume)
        {
            if (volume < 0)
            {
                volume = 1f;
            }

            if (isSoundStarted)
            {
                playingSound.Volume(volume);
            }
            else
            {
                this.volume = volume;
            }

            return this;
        }

        public AudioHandler Loop(bool loop)
        {
            if (isSoundStarted)
            {
                playingSound.Loop(loop);
            }
            else
            {
                this.loop = loop;
            }

            return this;
        }

        public AudioHandler Pitch(float pitch)
        {
            if (isSoundStarted)
            {
                playingSound.Pitch(pitch);
            }
            else
            {
                this.pitch = pitch;
            }

            return this;
        }

        public AudioHandler OnComplete(Action complete_action)
        {
            if (isSoundStarted)
            {
                playingSound.OnComplete(complete_action);
            }
            else
            {
                this.complete_action += complete_action;
            }

            return this;
        }

        public AudioHandler IgnorePause(bool ignore_pause)
        {
            if (CheckAllowSetBefore("Ignore Pause"))
            {
                this.ignore_pause = ignore_pause;
            }

            return this;
        }

        public AudioHandler Stream(AudioStream custom_stream)
        {
            if (CheckAllowSetBefore("Stream"))
            {
                result_stream = custom_stream;
            }

            return this;
        }

        /// <summary>
        /// Null or empty input changes nothing. With no intervals yet, the given array itself is
        /// kept. Otherwise values are added in place over the shorter length, so [1, 2] plus [0.5]
        /// becomes [1.5, 2] and extra entries are dropped.
        /// </summary>
        public AudioHandler AddIntervals(float[] intervals)
        {
            if (intervals == null || intervals.Length == 0)
            {
                return this;
            }

            if (CheckAllowSetBefore("Intervals"))
            {
                if (this.intervals == null || this.intervals.Length == 0)
                {
                    this.intervals = intervals;
                }
                else
                {
                    for (int i = 0; i < this.intervals.Length && i < intervals.Length; i++)
                    {
                        this.intervals[i] += intervals[i];
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Replaces rather than adds; null removes all pauses.
        /// </summary>
        public AudioHandler Intervals(float[] intervals)
        {
            if (CheckAllowSetBefore("Intervals"))
            {
                this.intervals = intervals;
            }

            return this;
        }

        public AudioHandler AllowDuplicate(bool duplicates_allowed)
        {
            if (CheckAllowSetBefore("AllowDuplicate"))
            {
                this.duplicates_allowed = duplicates_allowed;
            }

            return this;
        }

        public AudioHandler MixerGroup(AudioMixerGroup mixer_group)
        {
            if (isSoundStarted)
            {
                playingSound.MixerGroup(mixer_group);
            }
            else
            {
                this.mixer_group = mixer_group;
            }

            return this;
        }

        /// <summary>
        /// Wraps the source in a new AudioStream, whose constructor throws if the source is null or
        /// destroyed.
        /// </summary>
        [Obsolete("It is not safe to set AudioSource that can be destroyed on switch between scenes. Better buffer PlayingSound.")]
        public AudioHandler Source(AudioSource custom_source)
        {
            if (CheckAllowSetBefore("Source"))
            {
                result_stream = new AudioStream(custom_source);
            }

            return this;
        }

        public bool Loop()
        {
            return loop;
        }

        /// <summary>
        /// Returns false and logs a warning once the sound has started; setters that can't be
        /// forwarded use it as their guard.
        /// </summary>
        public bool CheckAllowSetBefore(string variable_name)
        {
            if (isSoundStarted)
            {
                Debug.LogWarning(log_prefix + "Can't be changed " + variable_name + " after start");
                return false;
            }

            return true;
        }
    }
}
