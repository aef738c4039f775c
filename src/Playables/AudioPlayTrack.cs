/*
 * Timeline track for the audio clip assets. It pushes its group index, duplicate rule and mixer
 * group into each clip's AudioHandler and names itself after the group.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Timeline;
using OBTAVEL.Audio;

namespace OBTAVEL.Playables
{
    [Serializable]
    [TrackClipType(typeof(AudioPlayClip))]
    [TrackClipType(typeof(AudioPlayName))]
    [TrackColor(0.66f, 0.12f, 0.77f)]
    public class AudioPlayTrack : PlayableTrack
    {
        [AudioGroupIndex]
        public int group;

        public bool allowDuplicate = true;

        public AudioMixerGroup mixerGroup;


        /// <summary>
        /// Runs when the track is enabled, so the clip handlers and the track name follow the saved
        /// fields.
        /// </summary>
        public void OnEnable()
        {
            RefreshTrack();
            RefreshName();
        }

        public void RefreshName()
        {
            this.ResetName();
        }

        public void ResetName()
        {
            name = "Play " + AudioGroupSettings.GetDefaultNameGroup(group);
        }

        /// <summary>
        /// An exception from any clip is logged, and the clips after it are not refreshed.
        /// </summary>
        public void RefreshTrack()
        {
            try
            {
                if (m_Clips != null)
                {
                    for (int i = 0; i < m_Clips.Count; i++)
                    {
                        RefreshClip(m_Clips[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Audio Track");
            }
        }

        /// <summary>
        /// Besides the track settings, each clip's clip-in becomes the handler's start offset and
        /// its time scale becomes the pitch: clipIn 1.5 and timeScale 2 give start_time 1.5 and
        /// pitch 2. A null asset is skipped, and any other asset type logs an error.
        /// </summary>
        public void RefreshClip(TimelineClip timelineClip)
        {
            var asset = timelineClip.asset;

            if (ReferenceEquals(asset, null))
            {
                return;
            }

            if (asset is AudioPlayAsset)
            {
                AudioPlayAsset playableAsset = (AudioPlayAsset)asset;
                var audioHandler = playableAsset.audio.stream;
                audioHandler.stream_group_id = group;
                audioHandler.duplicates_allowed = allowDuplicate;

                audioHandler.mixer_group = mixerGroup;

                audioHandler.start_time = (float)timelineClip.clipIn;
                audioHandler.pitch = (float)timelineClip.timeScale;
                timelineClip.displayName = playableAsset.ToString();
                return;
            }

            Debug.LogError("OBTAVEL Audio Track are not supported Unity Audio Source.");
        }
    }
}
