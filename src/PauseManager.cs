using System;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// The game's pause: scaled time stands still, and listeners such as the audio controller
    /// hear of it.
    /// </summary>
    public static class PauseManager
    {
        public static event Action<bool> OnPause;

        public static void SetPause(bool pause)
        {
            Time.timeScale = pause ? 0f : 1f;
            if (OnPause != null)
                OnPause(pause);
        }
    }
}
