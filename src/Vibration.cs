/*
 * Gates Android vibration behind a user setting kept in PlayerPrefs and a cached state. IsEnabled
 * reads the saved preference once, SetEnabled updates the state, optionally saves it and notifies
 * OnVibroEnabled listeners, and Vibrate forwards to a native Java class loaded on first use. If
 * that class can't be loaded the state becomes broken, and IsEnabled returns false for the rest of
 * the session.
 */
using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Device vibration through the native Android plugin
    /// </summary>
    public static class Vibration
    {
        private const string prefs_key = "vibroEnabled";
        private const string native_class_name = "com.psvplugins.nativevibration.Vibration";

        /// <summary>
        /// Enabled and disabled match the 1/0 stored in PlayerPrefs, so a saved value can be
        /// assigned directly. Unknown, the state at start, means the saved preference is read on
        /// the next call. Broken means the native class is unusable.
        /// </summary>
        private const int state_enabled = 1;
        private const int state_disabled = 0;
        private const int state_unknown = -1;
        private const int state_broken = -5;

        public static event Action<bool> OnVibroEnabled;

        private static AndroidJavaClass native_android_class = null;
        private static int valid_state = state_unknown;

        /// <summary>
        /// Listeners receive the requested value even when the state is broken and vibration stays
        /// off.
        /// </summary>
        public static void SetEnabled(bool enabled, bool save_settings = false)
        {
            if (save_settings)
            {
                PlayerPrefs.SetInt(prefs_key, enabled ? state_enabled : state_disabled);
                NextFrameCall.SavePrefs();
            }

            if (valid_state != state_broken)
            {
                valid_state = enabled ? state_enabled : state_disabled;
            }

            if (OnVibroEnabled != null)
            {
                OnVibroEnabled(enabled);
            }
        }

        public static bool IsEnabled()
        {
            if (valid_state == state_unknown)
            {
                // With no saved preference vibration is enabled.
                valid_state = PlayerPrefs.GetInt(prefs_key, state_enabled);
            }

            return valid_state == state_enabled;
        }

        public static void Vibrate(long milliseconds)
        {
            CallNative("Vibrate", milliseconds);
        }

        /// <summary>
        /// Only Android is reported as supported.
        /// </summary>
        public static bool IsAllowPlatform(RuntimePlatform platform)
        {
            return platform == RuntimePlatform.Android;
        }

        /// <summary>
        /// Does nothing unless vibration is enabled and the app runs on Android; the Java class is
        /// created on the first call and reused after that.
        /// </summary>
        private static void CallNative(string nameMethod, params object[] args)
        {
            if (!IsEnabled())
            {
                return;
            }

            if (Application.platform == RuntimePlatform.Android)
            {
                try
                {
                    if (native_android_class == null)
                    {
                        native_android_class = new AndroidJavaClass(native_class_name);
                        // A zero raw class pointer means the Java class was not found.
                        if (native_android_class.GetRawClass() == IntPtr.Zero)
                        {
                            valid_state = state_broken;
                            return;
                        }
                    }

                    native_android_class.CallStatic(nameMethod, args);
                }
                catch (Exception e)
                {
                    Utils.LogException(e, "Vibration: " + native_class_name + " class not found!\n");
                    // Any exception also marks the state broken, so later calls return at the
                    // IsEnabled check.
                    valid_state = state_broken;
                }
            }
        }
    }
}
