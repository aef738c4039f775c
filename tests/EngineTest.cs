using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// with empty pools, empty preferences and the invariant culture, and reads the log from the
    /// console.
    /// </summary>
    public abstract class EngineTest
    {
        protected readonly StringWriter log = new StringWriter();

        protected EngineTest()
        {
            Console.SetOut(log);
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            OBTAVELSettings.settings = new OBTAVELSettings();
            ResetManager();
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
                ((Queue<AudioStream>)pool.GetValue(group)).Clear();
            }
        }

        protected static void Frames(int count, float seconds = 0.1f)
        {
            for (int i = 0; i < count; i++)
                StandIn.RunFrame(seconds);
        }

        static readonly FieldInfo pool = typeof(AudioStreamContainer).GetField("stream_pool", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>The manager's static fields as they stand before its first use.</summary>
        static readonly FieldInfo[] managerFields = typeof(LocalizationManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic);
        static readonly object[] managerStart = Array.ConvertAll(managerFields, field => field.GetValue(null));

        protected static void ResetManager()
        {
            for (int i = 0; i < managerFields.Length; i++)
                managerFields[i].SetValue(null, managerStart[i]);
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
