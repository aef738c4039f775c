/*
 * Wraps a started AudioStream in a handle whose fluent setters change the stream only while it is
 * still playing. The handle subscribes its own Dispose to the stream's OnComplete, so finished
 * playback detaches it. After that, calls fall back to defaults and, in debug builds, log a
 * warning.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
	public sealed class PlayingSound : IDisposable
	{
		const string log_prefix = "AudioController: ";
		AudioStream stream;
		float audio_length;
		bool isPlaying = false;

		public bool allowWarnings = true;

		internal PlayingSound()
		{
			isPlaying = false;
			allowWarnings = false;
		}

		internal PlayingSound(AudioStream stream, float audio_length)
		{
			// A stream that is not playing leaves the handle unbound, so every setter does
			// nothing.
			if (stream.IsPlaying())
			{
				this.stream = stream;
				this.audio_length = audio_length;

				isPlaying = true;
				stream.OnComplete += Dispose;
			}
		}

		public bool IsSequence()
		{
			return isPlaying && stream.IsSequence();
		}

		public float Length()
		{
			return audio_length;
		}
		public float TimeLeft()
		{
			// A sequence reports its whole length instead of the stream's remaining time.
			if(CheckAllow()) return IsSequence() ? audio_length : stream.timeLeft;
			return 0;
		}

		[Obsolete("It is not safe to store a link to AudioStream. Better buffer PlayingSound container.")]
		public AudioStream GetStream()
		{
			if (!isPlaying) return null;
			return stream;
		}

		[Obsolete("It is not safe to store a link to AudioStream. Better buffer PlayingSound container.")]
		public PlayingSound GetStream(out AudioStream result)
		{
			result = GetStream();
			return this;
		}

		/// <summary>
		/// Set the volume level right after start
		/// </summary>
		/// <param name="volume"> // -1 is default volume.</param>
		public PlayingSound Volume(float volume)
		{
			// Any negative value, such as -1, maps to full volume 1.
			if (volume < 0) volume = 1;
			if (CheckAllow()) stream.volume = volume;
			return this;
		}

		public PlayingSound Loop(bool loop)
		{
			if (CheckAllow()) stream.loop = loop;
			return this;
		}

		public PlayingSound Pitch(float pitch)
		{
			if (CheckAllow()) stream.pitch = pitch;
			return this;
		}

		/// <summary>
		/// Calls when the end of stream achieved.
		/// If stream is already started - than callback calls just once
		/// </summary>
		public PlayingSound OnComplete(Action complete_action)
		{
			if(CheckAllow())
				stream.OnComplete += complete_action;
			else
			{
				// A finished stream runs the callback at once, so the caller is notified either
				// way.
				if (complete_action != null) complete_action();
			}
			return this;
		}

		public PlayingSound MixerGroup(AudioMixerGroup mixer_group)
		{
			if (CheckAllow()) stream.outputMixerGroup = mixer_group;
			return this;
		}

		public PlayingSound Stop()
		{
			if (isPlaying) stream.Stop();
			return this;
		}

		public static implicit operator float(PlayingSound sound)
		{
			// Lets the handle stand in wherever a float is expected, giving the time left.
			return sound.TimeLeft();
		}

		public void Dispose()
		{
			// Unsubscribing first stops the completed stream from keeping a reference to this
			// handle.
			if(stream != null) stream.OnComplete -= Dispose;
			isPlaying = false;
			stream = null;
		}

		bool CheckAllow()
		{
			if (isPlaying) return true;
			if (Debug.isDebugBuild && allowWarnings) Debug.LogWarning(log_prefix + "Can not access the stream because it is already completed!");
			return false;
		}

    }
}
