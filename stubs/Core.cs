// A plain stand-in of the engine, not the engine: objects, components, coroutines, time, logging
// and the application, with only the members the project calls. StandIn is the engine's own part,
// for tests and the example only: it runs the frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// This stub only checks for null, while Unity's conversion also gives false for a
        /// destroyed object.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return obj != null;
        }

        /// <summary>
        /// Does nothing in this stub, while in Unity it keeps the object when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();

        public bool activeSelf { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T[] GetComponents<T>() where T : Component
        {
            var result = new List<T>();
            foreach (var component in components)
                if (component is T)
                    result.Add((T)component);
            return result.ToArray();
        }

        /// <summary>
        /// This stub only sets the flag, while in Unity deactivating an object also stops the
        /// coroutines running on it.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            StandIn.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1;

        public WaitForSecondsRealtime(float seconds)
        {
            this.seconds = seconds;
        }

        public override bool keepWaiting
        {
            get
            {
                if (until < 0)
                    until = Time.unscaledTime + seconds;
                return Time.unscaledTime + StandIn.epsilon < until;
            }
        }
    }

    /// <summary>
    /// Runs its routine to the next yield at each step. A yielded IEnumerator runs nested until its
    /// MoveNext is false; WaitForSeconds waits on scaled time; anything else waits one frame.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        double resume_at;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
        }

        internal void Step()
        {
            if (Time.time + StandIn.epsilon < resume_at)
                return;

            while (!done && routines.Count > 0)
            {
                var routine = routines.Peek();
                bool moved;
                try
                {
                    moved = routine.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }

                if (!moved)
                {
                    routines.Pop();
                    continue;
                }

                if (routine.Current is IEnumerator)
                {
                    routines.Push((IEnumerator)routine.Current);
                    continue;
                }

                // A yielded Coroutine or AsyncOperation waits only one frame in this stub, while
                // Unity waits until that coroutine ends or that operation is done.
                var wait = routine.Current as WaitForSeconds;
                resume_at = wait != null ? Time.time + wait.seconds : 0;
                return;
            }
            done = true;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        readonly int done_frame;

        internal AsyncOperation(int frames)
        {
            done_frame = StandIn.frameCount + frames;
        }

        public bool isDone { get { return StandIn.frameCount >= done_frame; } }

        /// <summary>
        /// In this stub progress jumps straight from 0 to 1, while Unity reports intermediate
        /// values while loading.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale = 1f;
        internal static double unscaledTime;

        internal static void Advance(float seconds)
        {
            unscaledDeltaTime = seconds;
            deltaTime = seconds * timeScale;
            time += deltaTime;
            unscaledTime += seconds;
        }
    }

    public static class Mathf
    {
        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static float Repeat(float t, float length)
        {
            return t - (float)Math.Floor(t / length) * length;
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
                return target;
            return current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            return random.Next(min, max);
        }
    }

    public static class Debug
    {
        /// <summary>False unless a test sets it: the stand-in is never a developer build.</summary>
        public static bool isDebugBuild = false;

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception.GetType().Name + ": " + exception.Message);
        }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public enum SystemLanguage
    {
        English,
        Russian,
        German,
        French,
        Spanish
    }

    public static class Application
    {
        /// <summary>The device this runs on; a test may set it.</summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        /// <summary>The device's language; a test may set it.</summary>
        public static SystemLanguage systemLanguage = SystemLanguage.English;

        /// <summary>
        /// This stub always gives "1.0", while Unity gives the version set in the project.
        /// </summary>
        public static string version { get { return "1.0"; } }

        public static string temporaryCachePath { get { return Folder("Temp"); } }

        public static string persistentDataPath { get { return Folder("Persistent"); } }

        static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, name)).FullName;
        }
    }

    /// <summary>
    /// The engine's own part, for tests and the example only: nothing moves until a frame is run.
    /// </summary>
    public static class StandIn
    {
        internal const double epsilon = 1e-4;
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        internal static HashSet<KeyCode> keys_down = new HashSet<KeyCode>();

        /// <summary>Runs one frame: time, then the audio sources, then the coroutines.</summary>
        public static void RunFrame(float seconds)
        {
            frameCount++;
            keys_down = pressed;
            pressed = new HashSet<KeyCode>();
            Time.Advance(seconds);
            AudioSource.AdvanceAll(seconds);
            foreach (var coroutine in coroutines.ToArray())
            {
                if (!coroutine.done)
                    coroutine.Step();
            }
            coroutines.RemoveAll(c => c.done);
            keys_down.Clear();
        }

        /// <summary>The key is down during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pressed.Add(key);
        }
    }
}
