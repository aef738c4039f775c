using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBTAVEL.Tests
{
    /// <summary>
    /// Engine state is static: each test starts from default settings, a still clock, silent groups
    /// and empty preferences, and reads the log from the console.
    /// </summary>
    public abstract class EngineTest
    {
        protected readonly StringWriter log = new StringWriter();

        protected EngineTest()
        {
            Console.SetOut(log);
            OBTAVELSettings.settings = new OBTAVELSettings();
            Reset(typeof(LocalizationManager));
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Time.timeScale = 1f;
            AudioListener.pause = false;
            Debug.isDebugBuild = false;
            Application.platform = RuntimePlatform.LinuxPlayer;
            for (int i = 0; i < 3; i++)
            {
                var group = AudioControllerBase.GetGroup(i);
                group.Release();
                group.SetVolume(1f);
                group.Mute(false);
            }
        }

        protected static void Frames(int count, float seconds = 0.1f)
        {
            for (int i = 0; i < count; i++)
                StandIn.RunFrame(seconds);
        }

        /// <summary>Sets every static field of the class to its default, as before first use.</summary>
        protected static void Reset(Type type)
        {
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral)
                    field.SetValue(null, null);
            }
        }

        /// <summary>
        /// The library as the next run of the program sees it: a fresh load of the library and the
        /// engine, with only what was saved to files.
        /// </summary>
        protected static Assembly NextRun()
        {
            var context = new AssemblyLoadContext("next run", true);
            context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "UnityEngine.dll"));
            return context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "OBTAVEL.dll"));
        }

        protected static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false);
        }

        protected static AudioSource NewSource()
        {
            return new GameObject("test source").AddComponent<AudioSource>();
        }
    }
}
