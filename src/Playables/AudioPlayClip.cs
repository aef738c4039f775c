/*
 * Timeline clip asset that plays a directly assigned AudioClip. When the graph is built it loads
 * that clip into the handler and sets the duration from the clip's samples, or it clears the
 * handler's clips so the base asset returns Playable.Null.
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
    public class AudioPlayClip : AudioPlayAsset
    {
        private const string displayName = "Audio Clip";

        public AudioClip clip;

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            if (clip)
            {
                total_duration = CalculateDuration(clip);
                audio.stream.audio_clips = new AudioClip[] { clip };
            }
            else
            {
                // Clearing matters because the handler persists on the asset between graph builds.
                audio.stream.audio_clips = null;
            }

            return base.CreatePlayable(graph, owner);
        }

        public override string ToString()
        {
            if (clip)
            {
                return "Clip: " + clip.name;
            }

            return displayName;
        }
    }
}
