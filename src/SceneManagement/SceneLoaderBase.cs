using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBTAVEL.SceneManagement
{
    /// <summary>
    /// The one way a scene change goes: listeners hear that the screen is obscured, then the scene
    /// loads.
    /// </summary>
    public abstract class SceneLoaderBase
    {
        public static event Action OnScreenObscured;

        public static AsyncOperation LoadScene(string scene_name)
        {
            if (OnScreenObscured != null)
                OnScreenObscured();
            return SceneManager.LoadSceneAsync(scene_name);
        }
    }
}
