/*
 * Tests build timeline tracks and audio assets by hand. They check the settings each asset's
 * handler receives, what CreatePlayable derives from the clip, and what playing a graph does to
 * the audio groups. Clips made by Clip have exact lengths, so durations compare directly.
 */
using OBTAVEL.Audio;
using OBTAVEL.Localization;
using OBTAVEL.Playables;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace OBTAVEL.Tests
{
    public class PlayablesTests : EngineTest
    {
        [Fact]
        public void TrackOnEnablePushesItsSettingsIntoEachAudioClip()
        {
            var mixer = new AudioMixerGroup();
            // OnEnable copies the track's group, duplicate rule and mixer into each audio asset's
            // handler.
            var track = new AudioPlayTrack { group = AudioGroupSettings.VOICE, allowDuplicate = false, mixerGroup = mixer };
            var byClip = track.CreateClip<AudioPlayClip>();
            ((AudioPlayClip)byClip.asset).clip = Clip("line", 2f);
            // clipIn and timeScale become the handler's start time of 0.5 and pitch of 1.5.
            byClip.clipIn = 0.5;
            byClip.timeScale = 1.5;
            var byName = track.CreateClip<AudioPlayName>();
            ((AudioPlayName)byName.asset).clipName = "hello";
            track.CreateClip<ScriptableObject>();

            track.OnEnable();

            var handler = ((AudioPlayAsset)byClip.asset).audio.stream;
            Assert.Equal(AudioGroupSettings.VOICE, handler.stream_group_id);
            Assert.False(handler.duplicates_allowed);
            Assert.Same(mixer, handler.mixer_group);
            Assert.Equal(0.5f, handler.start_time);
            Assert.Equal(1.5f, handler.pitch);
            Assert.Equal(AudioGroupSettings.VOICE, ((AudioPlayAsset)byName.asset).audio.stream.stream_group_id);
            Assert.Equal("Play VOICE", track.name);
            Assert.Equal("Clip: line", byClip.displayName);
            Assert.Equal("Res: hello", byName.displayName);
            Assert.Contains("not supported Unity Audio Source", log.ToString());
        }

        [Fact]
        public void CreatePlayableTakesDurationFromTheClipAndCapsFromTheHandler()
        {
            var asset = new AudioPlayClip { clip = Clip("line", 2f) };
            var graph = PlayableGraph.Create();
            // Running the graph on unscaled time turns on the handler's ignore_pause.
            graph.SetTimeUpdateMode(DirectorUpdateMode.UnscaledGameTime);

            Assert.NotEqual(Playable.Null, asset.CreatePlayable(graph, null));
            Assert.Equal(2.0, asset.duration);
            Assert.True(asset.audio.stream.ignore_pause);
            Assert.Equal(ClipCaps.Blending | ClipCaps.SpeedMultiplier | ClipCaps.ClipIn, asset.clipCaps);
            // Looping on the handler adds the Looping cap.
            asset.audio.stream.Loop(true);
            Assert.True((asset.clipCaps & ClipCaps.Looping) != 0);

            // Without a clip no playable is made, and the duration becomes infinite.
            asset.clip = null;
            Assert.Equal(Playable.Null, asset.CreatePlayable(graph, null));
            Assert.Equal(double.PositiveInfinity, asset.duration);
        }

        [Fact]
        public void NameStretchingRecordsTheStandardLengthAndClampsOtherLanguages()
        {
            OBTAVELSettings.settings.languages = new[] { Languages.Language.English, Languages.Language.Russian };
            var asset = new AudioPlayName { clipName = "hello", allow_stretching = true };
            var graph = PlayableGraph.Create();

            asset.CreatePlayable(graph, null);
            Assert.Equal(1.0, asset.standard_duration, 3);

            LocalizationManager.SetLanguage(Languages.Language.Russian);
            // The Russian hello lasts 1.5 s, so fitting the 1 s standard would need pitch 1.5. The
            // pitch stops at 1.15, giving a duration of 1.5 / 1.15 ≈ 1.304 s.
            asset.CreatePlayable(graph, null);
            Assert.Equal(1.15f, asset.audio.stream.pitch);
            Assert.Equal(1.5 / 1.15, asset.duration, 3);

            asset.clipName = "no such clip";
            Assert.Equal(Playable.Null, asset.CreatePlayable(graph, null));
        }

        [Fact]
        public void PlayingTheGraphPlaysEachClipInItsGroupAndStoppingStopsIt()
        {
            var asset = new AudioPlayClip { clip = Clip("cue", 5f) };
            asset.audio.stream.Group(AudioGroupSettings.VOICE);
            var graph = PlayableGraph.Create();
            asset.CreatePlayable(graph, null);

            // Playing the graph starts cue in VOICE, and stopping it empties the group.
            graph.Play();
            Assert.True(AudioControllerBase.GetGroup(AudioGroupSettings.VOICE).GetPlayingNames().ContainsKey("cue"));

            graph.Stop();
            Assert.Empty(AudioControllerBase.GetGroup(AudioGroupSettings.VOICE).GetPlayingNames());
        }
    }
}
