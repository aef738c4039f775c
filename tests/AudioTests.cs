/*
 * Tests drive the static audio controller from outside: a handler is built from clips or from
 * resource names mixed with gap entries such as "||1", then configured and started. Each test then
 * checks group state, a real AudioSource and how often completion runs. Frames advances the clock
 * by 0.1 s per frame, so every timeline below is counted in tenths of a second. A clip made by
 * Clip lasts exactly the seconds given, which is where the lengths and TimeLeft values come from.
 */
using System.Globalization;
using OBTAVEL.Audio;
using OBTAVEL.SceneManagement;
using UnityEngine;
using Xunit;

namespace OBTAVEL.Tests
{
    public class AudioTests : EngineTest
    {
        static bool Playing(int group, string name)
        {
            return AudioControllerBase.GetGroup(group).IsSoundPlaying(name);
        }

        [Fact]
        public void QueueByNamePlaysEachClipWithTheGapThenCompletesOnce()
        {
            int completed = 0;
            // "||1" is not a clip but a 1 s gap before beep; OnComplete is chained before Start so
            // the count covers the whole queue.
            var sound = AudioControllerBase.Play("hello", "||1", "beep").OnComplete(() => completed++).Start();

            Frames(1);
            Assert.True(Playing(AudioGroupSettings.FX, "hello"));
            // At 2.0 s beep has still not begun, and by 2.1 s it plays, so it waits for hello and
            // then for the gap.
            Frames(19);
            Assert.False(Playing(AudioGroupSettings.FX, "beep"));
            Frames(1);
            Assert.True(Playing(AudioGroupSettings.FX, "beep"));
            // Five more frames pass beep's end: completion runs once, and the later frames show it
            // never runs a second time.
            Frames(5);
            Assert.Equal(1, completed);
            Assert.Equal(0f, sound.TimeLeft());
            Frames(5);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void FinishedStreamReturnsToItsGroupAndIsUsedAgain()
        {
            var first = AudioControllerBase.Play("beep").Group(AudioGroupSettings.VOICE).Start();
            var stream = first.GetStream();
            // beep lasts 0.5 s, so six frames (0.6 s) run past its end and the handle lets go of
            // its stream.
            Assert.Equal(0.5f, first.TimeLeft(), 3);
            Frames(6);
            Assert.Null(first.GetStream());

            // The next request in the same group is served by that pooled stream, which
            // Assert.Same checks by reference.
            var second = AudioControllerBase.Play(Clip("b", 0.2f)).Group(AudioGroupSettings.VOICE).Start();
            Assert.Same(stream, second.GetStream());
        }

        [Fact]
        public void EmptyRequestOrUnknownNameCompletesAtOnceAndPlaysNothing()
        {
            int completed = 0;
            // None of these requests yields anything playable: an empty clip array, an unknown
            // name, and a queue of unknown names. Each one completes during Start.
            AudioControllerBase.Play(new AudioClip[0]).OnComplete(() => completed++).Start();
            AudioControllerBase.Play("no such sound").OnComplete(() => completed++).Start();
            AudioControllerBase.Play("no such sound", "||1", "nor this").OnComplete(() => completed++).Start();

            Assert.Equal(3, completed);
            Assert.False(AudioControllerBase.GetGroup(AudioGroupSettings.FX).IsSoundPlaying(null));
        }

        [Fact]
        public void QueuePausesAddUpBeforeTheNextClipFound()
        {
            // Gaps before a name that does not load are added to the next clip's gap: 1 + 0.5 =
            // 1.5 before beep. "||x" adds nothing, and the trailing "||2" has no clip after it, so
            // gaps [0, 1.5] remain for two clips.
            var handler = AudioControllerBase.Play("hello", "||1", "missing", "||0.5", "||x", "beep", "||2");

            Assert.Equal(new[] { 0f, 1.5f }, handler.intervals);
            Assert.Equal(2, handler.audio_clips.Length);
            // Values are added element-wise: [0 + 0.5, 1.5 + 0.5] = [0.5, 2], and the third value
            // has no clip to go with.
            handler.AddIntervals(new[] { 0.5f, 0.5f, 2f });
            Assert.Equal(new[] { 0.5f, 2f }, handler.intervals);

            // Under a comma-decimal culture "||1.5" still reads as 1.5, so gap parsing ignores the
            // current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(new[] { 0f, 1.5f }, AudioControllerBase.Play("hello", "||1.5", "beep").intervals);
        }

        [Fact]
        public void HandlerSettingsReachTheSourceAndLockAfterStart()
        {
            var source = NewSource();
            var mixer = new UnityEngine.Audio.AudioMixerGroup();
            var handler = AudioControllerBase.Play(Clip("x", 1f)).Source(source)
                .Volume(0.5f).Pitch(2f).MixerGroup(mixer).IgnorePause(true);
            handler.Start();

            Assert.True(source.isPlaying);
            Assert.Equal(0.5f, source.volume);
            Assert.Same(mixer, source.outputAudioMixerGroup);
            Assert.True(source.ignoreListenerPause);

            // A group change after Start is refused with a log line, and the handler stays in FX.
            handler.Group(AudioGroupSettings.MUSIC);
            Assert.Equal(AudioGroupSettings.FX, handler.stream_group_id);
            Assert.Contains("Can't be changed Group after start", log.ToString());

            // The 1 s clip at pitch 2 lasts 0.5 s, so 0.6 s ends it.
            Frames(6);
            Assert.False(source.isPlaying);
        }

        [Fact]
        public void DuplicateInGroupIsRefusedAndCompletesAtOnce()
        {
            var clip = Clip("dup", 1f);
            AudioControllerBase.Play(clip).Start();
            int completed = 0;
            // The leading null is part of the clip list. Since dup already plays in FX, Start
            // completes the handler at once and returns a handle with no time left.
            var handler = AudioControllerBase.Play(null, clip).AllowDuplicate(false).OnComplete(() => completed++);
            var second = handler.Start();

            Assert.Equal(1, completed);
            Assert.Equal(0f, second.TimeLeft());
            Assert.False(handler.isSoundStarted);
            // Only one dup stops, so the refused request added none.
            Assert.Equal(1, AudioControllerBase.GetGroup(AudioGroupSettings.FX).StopSound("dup"));
            // Starting the same handler again and stopping it leaves the count at 1.
            handler.Start().Stop();
            Assert.Equal(1, completed);
            Assert.Equal(0f, AudioControllerBase.Play((AudioClip)null).AllowDuplicate(false).Start().TimeLeft());
        }

        [Fact]
        public void NewSoundInSoloGroupStopsTheOthers()
        {
            bool firstCompleted = false;
            // Starting a second VOICE sound stops the first and runs the first one's callback.
            AudioControllerBase.Play(Clip("one", 5f)).Group(AudioGroupSettings.VOICE).OnComplete(() => firstCompleted = true).Start();
            AudioControllerBase.Play(Clip("two", 5f)).Group(AudioGroupSettings.VOICE).Start();

            Assert.True(firstCompleted);
            Assert.False(Playing(AudioGroupSettings.VOICE, "one"));
            Assert.True(Playing(AudioGroupSettings.VOICE, "two"));
        }

        [Fact]
        public void LiveHandleChangesVolumePitchAndStops()
        {
            var source = NewSource();
            int completed = 0;
            var sound = AudioControllerBase.Play(Clip("live", 2f)).Source(source).Start();
            sound.Volume(0.25f).Pitch(2f).OnComplete(() => completed++);
            Frames(5);

            Assert.Equal(0.25f, source.volume);
            Assert.Equal(2f, source.pitch);
            // Five frames are 0.5 s, and at pitch 2 the source is 1 s into the 2 s clip, leaving
            // (2 - 1) / 2 = 0.5 s.
            Assert.Equal(1f, source.time, 3);
            Assert.Equal(0.5f, sound.TimeLeft(), 3);

            sound.Stop();
            Assert.False(source.isPlaying);
            Assert.Equal(1, completed);
            // A callback added after completion runs at once.
            sound.OnComplete(() => completed++);
            Assert.Equal(2, completed);
        }

        [Fact]
        public void LoopingRemovesTheStopMonitorAndUnloopingRestoresIt()
        {
            var source = NewSource();
            bool completed = false;
            var sound = AudioControllerBase.Play(Clip("loop", 0.5f)).Source(source).OnComplete(() => completed = true).Start();
            // Twelve frames (1.2 s) span more than two passes of the 0.5 s clip with no stop and
            // no completion.
            sound.Loop(true);
            Frames(12);
            Assert.True(source.isPlaying);
            Assert.False(completed);

            sound.Loop(false);
            Frames(6);
            Assert.False(source.isPlaying);
            Assert.True(completed);
        }

        [Fact]
        public void GroupVolumeAndMuteReachPlayingSourcesAndSavedValuesStartNewGroups()
        {
            var fx = NewSource();
            AudioControllerBase.Play(Clip("fx", 5f)).Source(fx).Volume(0.5f).Start();
            AudioControllerBase.Play(Clip("music", 5f)).Group(AudioGroupSettings.MUSIC).Volume(0.5f).Start();

            // Group volume multiplies the sound's own volume: 0.5 × 0.5 = 0.25 on the FX source.
            AudioControllerBase.SetSoundsVolume(0.5f);
            AudioControllerBase.SetMusicVolume(0.2f, true);
            AudioControllerBase.MuteAllStreams(true);

            Assert.Equal(0.25f, fx.volume);
            Assert.True(fx.mute);
            var music = AudioControllerBase.GetGroup(AudioGroupSettings.MUSIC).GetPlayingNames();
            // The map reports the music sound's own 0.5, not 0.5 × 0.2.
            Assert.Equal(0.5f, music["music"], 5);
            // A new MUSIC container starts at the 0.2 that was set with the true flag, while a new
            // FX container starts at 1 even though FX was set to 0.5.
            Assert.Equal(0.2f, new AudioStreamContainer(new AudioGroupSettings(true, true, 1f), "MUSIC").Volume);
            Assert.Equal(1f, new AudioStreamContainer(new AudioGroupSettings(false, false, 1f), "FX").Volume);
        }

        [Fact]
        public void StopSoundAndIsSoundPlayingFindSoundsByName()
        {
            var group = AudioControllerBase.GetGroup(AudioGroupSettings.FX);
            AudioControllerBase.Play(Clip("Shot", 5f)).Start();
            AudioControllerBase.Play(Clip("Shot", 5f)).Start();

            Assert.True(group.IsSoundPlaying("Shot"));
            // The two sounds named Shot share a single key.
            Assert.Equal(new[] { "Shot" }, group.GetPlayingNames().Keys);
            // IsSoundPlaying matches case exactly, yet StopSound("shot") stops both sounds; an
            // empty name stops none.
            Assert.False(group.IsSoundPlaying("shot"));
            Assert.Equal(0, group.StopSound(""));
            Assert.Equal(2, group.StopSound("shot"));
            Assert.False(group.IsSoundPlaying(null));
        }

        [Fact]
        public void GamePauseHoldsSourcesUnlessTheyIgnoreIt()
        {
            var held = NewSource();
            var going = NewSource();
            AudioControllerBase.Play(Clip("held", 5f)).Source(held).Start();
            AudioControllerBase.Play(Clip("going", 5f)).Source(going).IgnorePause(true).Start();

            PauseManager.SetPause(true);
            Frames(5);
            PauseManager.SetPause(false);

            // Under pause the held source stays at 0 while the one ignoring pause reaches 0.5 s.
            Assert.Equal(0f, held.time);
            Assert.Equal(0.5f, going.time, 3);
        }

        [Fact]
        public void QueueThatIgnoresPauseWaitsItsGapsInRealTime()
        {
            var source = NewSource();
            var handler = AudioControllerBase.Play(Clip("a", 0.2f), Clip("b", 0.2f)).Intervals(new[] { 0f, 1f });
            handler.Source(source).IgnorePause(true).Start();
            PauseManager.SetPause(true);
            float pausedAt = Time.time;

            // At 0.3 s the 0.2 s clip a is over and the 1 s gap is running. By 1.3 s, past 0.2 + 1
            // = 1.2, b plays even though Time.time has not moved.
            Frames(3);
            Assert.False(source.isPlaying);
            Frames(10);
            Assert.Equal("b", source.clip.name);
            Assert.True(source.isPlaying);
            Assert.Equal(pausedAt, Time.time);
            PauseManager.SetPause(false);
        }

        [Fact]
        public void SceneChangeReleasesSoundsAndLeavesMusic()
        {
            AudioControllerBase.Play(Clip("fx", 5f)).Start();
            AudioControllerBase.Play(Clip("voice", 5f)).Group(AudioGroupSettings.VOICE).Start();
            AudioControllerBase.Play(Clip("music", 5f)).Group(AudioGroupSettings.MUSIC).Start();

            // A scene load releases FX and VOICE sounds but keeps MUSIC playing.
            SceneLoaderBase.LoadScene("Next");

            Assert.False(Playing(AudioGroupSettings.FX, "fx"));
            Assert.False(Playing(AudioGroupSettings.VOICE, "voice"));
            Assert.True(Playing(AudioGroupSettings.MUSIC, "music"));
        }
    }
}
