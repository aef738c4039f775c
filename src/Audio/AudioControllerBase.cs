/*
 * Static entry point to the audio system: on first use it builds one AudioStreamContainer per
 * configured audio group, ties listener pause to PauseManager and releases non-music groups
 * whenever SceneLoaderBase reports the screen obscured. Play overloads turn clips, given directly
 * or found by name through LocalizationManager, into an AudioHandler; nothing sounds until that
 * handler is started, and the handler finds its group again through GetGroup. The volume and mute
 * helpers loop over the groups array, splitting it by whether a group is music-like.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using OBTAVEL.SceneManagement;
using UnityEngine;

namespace OBTAVEL.Audio
{
    /// <summary>
    /// An object to control behaviour music and sounds
    /// </summary>
    public abstract class AudioControllerBase
    {
        /// <summary>
        /// One container per entry of the audio_groups setting, in the same order, so a group index
        /// is a position in this array; the static constructor fills it.
        /// </summary>
        protected static AudioStreamContainer[] groups;

        /// <summary>
        /// Errors are always logged; other messages only when audio_controller_debug is set.
        /// </summary>
        internal static void LogMessage(string msg, bool error = false)
        {
            msg = "AudioController: " + msg;
            if (error)
            {
                Debug.LogError(msg);
            }
            else if (OBTAVELSettings.settings.audio_controller_debug)
            {
                Debug.Log(msg);
            }
        }

        /// <summary>
        /// Runs once, before the first access to any static member, so groups exist before any
        /// Play, GetGroup or volume call. Pause(false) clears any listener pause that is already
        /// set.
        /// </summary>
        static AudioControllerBase()
        {
            PauseManager.OnPause += Pause;
            Pause(false);

            AudioGroupSettings[] settings = OBTAVELSettings.settings.audio_groups;
            groups = new AudioStreamContainer[settings.Length];
            for (int i = 0; i < settings.Length; i++)
            {
                groups[i] = new AudioStreamContainer(settings[i], AudioGroupSettings.GetDefaultNameGroup(i));
            }

            SceneLoaderBase.OnScreenObscured += ReleaseLeaveMusic;
        }

        /// <summary>
        /// Immediately plays an audio by custom AudioClip
        /// </summary>
        public static AudioHandler Play(params AudioClip[] clip)
        {
            // A null or empty list gives a handler with no clips; starting it fires its completion
            // callbacks at once and plays nothing.
            if (clip == null || clip.Length == 0)
            {
                LogMessage("ArgumentNull - AudioClips can not be empty!", true);
                return new AudioHandler(null);
            }

            return new AudioHandler(clip);
        }

        /// <summary>
        /// Imediately plays an audio by name
        /// </summary>
        /// <param name="sound">Sound name</param>
        public static AudioHandler Play(string sound)
        {
            // A name with no sound found yields a clipless handler, and nothing is logged here.
            AudioClip clip = LocalizationManager.GetSound(sound);
            if (clip)
            {
                return new AudioHandler(new AudioClip[] { clip });
            }
            else
            {
                return new AudioHandler(null);
            }
        }

        /// <summary>
        /// Imediately plays queue sound by sounds names
        /// Arguments starting with "||" followed by a number are considered breaks in the queue in seconds
        /// </summary>
        /// <param name="sound">Names sound array</param>
        public static AudioHandler Play(params string[] sound)
        {
            if (sound == null || sound.Length == 0)
            {
                LogMessage("ArgumentNull - Audio clip names can not be empty!", true);
                return new AudioHandler(null);
            }

            // A single name goes to the one-name overload, so no intervals are set.
            if (sound.Length == 1)
            {
                return Play(sound[0]);
            }
            else
            {
                List<AudioClip> clips = new List<AudioClip>();
                List<float> intervals = new List<float>();
                float waiter = 0;

                // For example {"a", "||1", "||0.5", "b"} yields clips [a, b] with intervals [0,
                // 1.5]: each summed pause goes before the next clip that is found. Unknown names
                // are dropped and their pending pause carries over to the next clip, and a pause
                // after the last clip is discarded.
                for (int i = 0; i < sound.Length; i++)
                {
                    // "||1.5" adds 1.5 s of pause. Consecutive pauses add up, and unparseable ones
                    // are ignored. The decimal separator is always a dot, whatever the culture.
                    if (sound[i].StartsWith("||"))
                    {
                        float waitTime;
                        if (float.TryParse(sound[i].Substring(2), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out waitTime))
                        {
                            waiter += waitTime;
                        }
                    }
                    else
                    {
                        var s = LocalizationManager.GetSound(sound[i]);
                        if (s)
                        {
                            intervals.Add(waiter);
                            waiter = 0;
                            clips.Add(s);
                        }
                    }
                }

                if (clips.Count == 0)
                {
                    LogMessage("No sound was found for a queue! Sound Names: " + string.Join(", ", sound), true);
                    return new AudioHandler(null);
                }

                return new AudioHandler(clips.ToArray()).Intervals(intervals.ToArray());
            }
        }

        /// <summary>
        /// Applies to every group that is not music-like; save_settings is passed on to each group.
        /// </summary>
        public static void SetSoundsVolume(float volume, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (!groups[i].IsMusicLike())
                {
                    groups[i].SetVolume(volume, save_settings);
                }
            }
        }

        public static void SetMusicVolume(float volume, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (groups[i].IsMusicLike())
                {
                    groups[i].SetVolume(volume, save_settings);
                }
            }
        }

        public static void MuteAllStreams(bool mute, bool save_settings = false)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                groups[i].Mute(mute, save_settings);
            }
        }

        /// <summary>
        /// Pauses the AudioListener, so sources with ignoreListenerPause set keep playing.
        /// </summary>
        public static void Pause(bool pause)
        {
            AudioListener.pause = pause;
        }

        /// <summary>
        /// Releases only the groups that are not music-like, so music keeps playing while the
        /// screen is obscured.
        /// </summary>
        public static void ReleaseLeaveMusic()
        {
            for (int i = 0; i < groups.Length; i++)
            {
                if (!groups[i].IsMusicLike())
                {
                    groups[i].Release();
                }
            }
        }

        /// <summary>
        /// Any exception, such as an index outside the groups array, is logged and null is
        /// returned; AudioHandler.Start then plays nothing.
        /// </summary>
        public static AudioStreamContainer GetGroup(int index)
        {
            try
            {
                return groups[index];
            }
            catch (Exception e)
            {
                Utils.LogException(e, "Audio Groups are not initialized!");
                return null;
            }
        }
    }
}
