/*
 * Timeline clip asset that finds its clip by name through LocalizationManager when the graph is
 * built. A found clip is loaded into the handler and SetStretching sets its duration; an empty or
 * unknown name clears the handler's clips, so the base asset returns Playable.Null.
 */
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Playables;
using System;

namespace OBTAVEL.Playables
{
    /// <summary>
    /// An asset that can be used to play a single audio for Timeline.
    /// </summary>
    [Serializable]
    [DisplayName(displayName)]
    public class AudioPlayName : AudioPlayAsset
    {
        private const string displayName = "Audio In Resources";

        public string clipName;

        public double standard_duration;

        public bool allow_stretching;

        public static AudioClip GetClip(string clipName)
        {
            return LocalizationManager.GetSound(clipName);
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            if (!string.IsNullOrEmpty(this.clipName))
            {
                var clip = GetClip(this.clipName);
                if (clip)
                {
                    SetStretching(clip);
                    audio.stream.audio_clips = new AudioClip[] { clip };
                    return base.CreatePlayable(graph, owner);
                }
            }

            audio.stream.audio_clips = null;

            return base.CreatePlayable(graph, owner);
        }

        /// <summary>
        /// With stretching on, the standard language or a missing standard (under 0.1 s) records
        /// the clip's pitched length as standard_duration. Other languages get the pitch clip
        /// length / standard, clamped to 0.85–1.15: an 11 s clip against 10 s plays at 1.1 and
        /// lasts 10 s, while a 15 s clip is capped at 1.15 and lasts about 13.04 s.
        /// </summary>
        private void SetStretching(AudioClip clip)
        {
            if (allow_stretching)
            {
                if (LocalizationManager.GetLanguage() == OBTAVELSettings.settings.audio_standard_lang || standard_duration < 0.1f)
                {
                    total_duration = CalculateDuration(clip);
                    standard_duration = total_duration / Mathf.Abs(audio.stream.pitch);
                }
                else
                {
                    float pitch = (float)CalculatePitch(clip, standard_duration);
                    audio.stream.Pitch(Mathf.Clamp(pitch, 0.85f, 1.15f));
                    total_duration = CalculateDuration(clip) / audio.stream.pitch;
                }
            }
            else
            {
                total_duration = CalculateDuration(clip);
            }
        }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(clipName))
            {
                return "Res: " + clipName;
            }

            return displayName;
        }
    }
}
