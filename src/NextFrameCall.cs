using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Calls deferred to the next frame, made once however often they are asked for in a frame.
    /// </summary>
    public static class NextFrameCall
    {
        private static bool save_prefs_requested;

        public static void SavePrefs()
        {
            if (save_prefs_requested)
                return;

            save_prefs_requested = true;
            CoroutineHandler.Start(SavePrefsOnNextFrame());
        }

        private static IEnumerator SavePrefsOnNextFrame()
        {
            yield return null;
            save_prefs_requested = false;
            PlayerPrefs.Save();
        }
    }
}
