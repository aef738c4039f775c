using System;
using System.IO;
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
            PlayerPrefs.DeleteAll();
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

        /// <summary>A restart of the program, for one static class: its fields start anew.</summary>
        protected static void Restart(Type type)
        {
            type.TypeInitializer.Invoke(null, null);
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
