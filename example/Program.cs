// Plays the engine's part: loads the language, prints a text, plays a queue of sounds by name with
// a pause between them and runs frames until the queue completes.
using System;
using System.Collections.Generic;
using OBTAVEL;
using OBTAVEL.Audio;
using UnityEngine;

static class Program
{
    static void Main()
    {
        Console.WriteLine("Language: " + LocalizationManager.GetLanguage());
        Console.WriteLine("Text 'greeting': " + LocalizationManager.GetText("greeting"));

        bool finished = false;
        AudioControllerBase.Play("hello", "||0.5", "beep").OnComplete(() => finished = true).Start();

        var heard = new HashSet<string>();
        while (!finished)
        {
            StandIn.RunFrame(0.05f);
            foreach (var name in AudioControllerBase.GetGroup(AudioGroupSettings.FX).GetPlayingNames().Keys)
            {
                if (heard.Add(name))
                    Console.WriteLine(string.Format("{0,5:0.00} s  playing '{1}'", Time.time, name));
            }
        }
        Console.WriteLine(string.Format("{0,5:0.00} s  queue complete", Time.time));
    }
}
