/*
 * Polls every added key once per frame on a single coroutine and calls the matching action when
 * that key goes down. keys and actions are parallel lists kept in step by index, so adding the
 * same key twice gives it two actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.Utility
{
    /// <summary>
    /// Calls each key's actions with the key in every frame where it goes down.
    /// </summary>
    public static class KeyListener
    {
        private static readonly List<KeyCode> keys = new List<KeyCode>();
        private static readonly List<Action<KeyCode>> actions = new List<Action<KeyCode>>();

        public static void AddKey(KeyCode key, Action<KeyCode> action)
        {
            // Only the first add starts the loop, and the loop never ends, so every later add
            // joins that same loop.
            if (keys.Count == 0)
                CoroutineHandler.Start(Listen());
            keys.Add(key);
            actions.Add(action);
        }

        private static IEnumerator Listen()
        {
            while (true)
            {
                for (int i = 0; i < keys.Count; i++)
                {
                    if (Input.GetKeyDown(keys[i]))
                        actions[i](keys[i]);
                }
                yield return null;
            }
        }
    }
}
