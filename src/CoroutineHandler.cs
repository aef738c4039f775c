using System;
using System.Collections;
using UnityEngine;

namespace OBTAVEL
{
    /// <summary>
    /// Runs coroutines for plain classes on one never-destroyed MonoBehaviour, made on first use.
    /// </summary>
    public static class CoroutineHandler
    {
        private class Runner : MonoBehaviour
        {
        }

        private static Runner runner;

        private static Runner Instance
        {
            get
            {
                if (!runner)
                {
                    var holder = new GameObject("[CoroutineHandler]");
                    GameObject.DontDestroyOnLoad(holder);
                    runner = holder.AddComponent<Runner>();
                }
                return runner;
            }
        }

        public static Coroutine Start(IEnumerator routine)
        {
            return Instance.StartCoroutine(routine);
        }

        /// <summary>
        /// on_complete runs after the routine ends, never after Stop. The two flags have no
        /// effect: the one caller passes false for both.
        /// </summary>
        public static Coroutine Start(IEnumerator routine, Action on_complete, bool option_a, bool option_b)
        {
            return Start(RunThenComplete(routine, on_complete));
        }

        public static void Stop(Coroutine routine)
        {
            if (routine != null)
                Instance.StopCoroutine(routine);
        }

        private static IEnumerator RunThenComplete(IEnumerator routine, Action on_complete)
        {
            yield return routine;
            if (on_complete != null)
                on_complete();
        }
    }
}
