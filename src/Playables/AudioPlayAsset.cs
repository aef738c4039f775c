using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace OBTAVEL.Playables
{
    /// <summary>
    /// An audio asset (clip) that can be played back by a playable track.
    /// </summary>
    [Serializable]
    public abstract class AudioPlayAsset : PlayableAsset, ITimelineClipAsset
    {
        /// <summary>
        /// Set by subclasses in CreatePlayable; the duration property reports it only while the
        /// handler has clips.
        /// </summary>
        protected double total_duration;

        /// <summary>
        /// Flags to define the capabilities of the clip
        /// </summary>
        public ClipCaps clipCaps
        {
            get
            {
                // Every clip can blend, change speed and start from a clip-in offset; looping is
                // offered only when the handler is set to loop.
                ClipCaps mask = ClipCaps.Blending | ClipCaps.SpeedMultiplier | ClipCaps.ClipIn;

                if (audio.stream.Loop())
                    mask |= ClipCaps.Looping;

                return mask;
            }
        }

        public override double duration
        {
            get
            {
                // With no clips assigned, Timeline gets the default PlayableAsset duration instead
                // of a stale value.
                if (audio.stream.audio_clips == null)
                    return base.duration;

                return total_duration;
            }
        }

        /// <summary>
        /// Creates a new AudioPlayable instance for playback
        /// </summary>
        /// <param name="graph">A reference to the graph that owns the asset.</param>
        /// <param name="owner">A reference to the GameObject that triggered the clip.</param>
        /// <returns> Returns a new AudioPlayable, or Playable.Null when there is no clip.</returns>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // A graph running on unscaled time keeps its sounds playing through
            // AudioListener.pause. Once the handler has started, it refuses this change with a
            // warning.
            audio.stream.IgnorePause(graph.GetTimeUpdateMode() == DirectorUpdateMode.UnscaledGameTime);

            if (audio.stream.audio_clips == null)
            {
                return Playable.Null;
            }

            // The behaviour is passed as the template with zero inputs. Its memberwise Clone
            // shares the same AudioHandler across copies.
            return ScriptPlayable<AudioPlayBehaviour>.Create(graph, audio, 0);
        }


        /// <summary>
        /// Calculate audio clip duration.
        /// </summary>
        /// <returns>Audio clip duration.</returns>
        public static double CalculateDuration(AudioClip clip)
        {
            // Length in seconds from the sample count, e.g. 88200 samples at 44100 Hz = 2.0 s.
            return (double)clip.samples / clip.frequency;
        }

        public static double CalculatePitch(AudioClip clip, double required_duration)
        {
            // Pitch that fits the clip into required_duration, e.g. a 2.0 s clip into 2.5 s gives
            // 0.8. A zero duration divides by zero.
            return (double)clip.samples / clip.frequency / required_duration;
        }

        public AudioPlayBehaviour audio = new AudioPlayBehaviour();
    }
}
