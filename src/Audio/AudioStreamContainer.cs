/*
 * Manages one named audio group. It keeps one persistent GameObject that holds every AudioSource
 * made for the group, and a pool of reusable AudioStream objects. It loads the group volume and
 * mute flag from PlayerPrefs keys built from a prefix plus the group name. Stop and playing
 * queries go out through the counter events, where each subscriber adds to a shared ref counter.
 * Volume and mute changes are broadcast through their own events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBTAVEL.Audio
{
	/// <summary>
	/// AudioStreamContainer container class.
	/// </summary>
	public sealed class AudioStreamContainer
	{
		Queue<AudioStream> stream_pool = new Queue<AudioStream>();

		/// <summary>
		/// Stream type delegate.
		/// </summary>
		public delegate void CounterCallback(string snd_name, ref int counter);
		public event CounterCallback OnSoundPlayingRequest;
		public event CounterCallback OnStopSound;
		public event Action<float> OnGroupVolumeChanged;
		public event Action<bool> OnGroupMuted;

		private const string settings_volume_pref = "volume";
		private const string settings_muted_pref = "muted";

		private readonly GameObject src_parent;

		public readonly string stream_type_name;
		public readonly AudioGroupSettings group_settings;

		private float volume;
		private bool mute;
		private bool solo_playing;
		private Coroutine fadeVolumeAction;

		public AudioStreamContainer(AudioGroupSettings group_settings, string name)
		{
			stream_type_name = name;
			this.group_settings = group_settings;
			solo_playing = group_settings.isSoloGroup;
			// With no saved key, the group starts at full volume and unmuted.
			volume = PlayerPrefs.GetFloat(settings_volume_pref + name, 1f);
			mute = PlayerPrefs.GetInt(settings_muted_pref + name, 0) == 1;
			src_parent = new GameObject("[" + name + "] AudioSources");
			// Keeps the source holder, and with it every AudioSource it holds, alive across scene
			// loads.
			GameObject.DontDestroyOnLoad(src_parent);
		}

		/// <summary>
		/// Create container stream type.
		/// </summary>
		public AudioStream CreateStream()
		{
			AudioControllerBase.LogMessage("Creating new stream on group " + stream_type_name);
			AudioSource src = src_parent.AddComponent<AudioSource>();
			return new AudioStream(src);
		}

		internal void EnqueueStream(AudioStream stream)
		{
			stream_pool.Enqueue(stream);
		}

		private AudioStream DequeueStream()
		{
			AudioStream stream = null;
			if (stream_pool.Count > 0)
			{
				stream = stream_pool.Dequeue();
			}

			return stream;
		}

		public Dictionary<string, float> GetPlayingNames()
		{
			AudioSource[] array = src_parent.GetComponents<AudioSource>();
			Dictionary<string, float> dict = new Dictionary<string, float>();
			float group_factor = VolumeMultiplierForStreams();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i].isPlaying)
					dict[array[i].clip.name] = group_factor > 0 ? (array[i].volume / group_factor) : 0;
			}
			return dict;
		}
		internal AudioStream GetStream()
		{
			AudioStream stream = DequeueStream();
			// When the dequeued entry is not usable, a new stream is created if the pool is now
			// empty; otherwise the method recurses to try the next pooled entry.
			if (!stream)
			{

				if (stream_pool.Count == 0)
					stream = CreateStream();
				else
					stream = GetStream();
			}
			return stream;
		}

		public int StopSound(string snd_name)
		{
			AudioControllerBase.LogMessage("StopSound " + snd_name);

			int stopped = 0;
			// Each handler adds its own count of stopped sounds to the ref counter; a null or
			// empty name reaches no handler and returns 0.
			if (!string.IsNullOrEmpty(snd_name) && OnStopSound != null)
				OnStopSound(snd_name, ref stopped);
			return stopped;
		}

		public bool IsSoundPlaying(string snd_name)
		{
			int playing = 0;
			if (OnSoundPlayingRequest != null)
				OnSoundPlayingRequest(snd_name, ref playing);
			return playing > 0;
		}

		public void Release()
		{
			int total = 0;
			if(OnStopSound != null)
				OnStopSound(null, ref total);
		}

		public void Mute(bool mute, bool save_settings = false)
		{
			this.mute = mute;
			if (save_settings)
			{
				PlayerPrefs.SetInt(settings_muted_pref + stream_type_name, mute ? 1 : 0);
				NextFrameCall.SavePrefs();
			}
			if (OnGroupMuted != null) OnGroupMuted(mute);
		}

		public bool IsMusicLike()
		{
			return group_settings.isMusicLike;
		}

		public bool IsMuted()
		{
			return mute;
		}

		public float Volume
		{
			get { return volume; }
			// The setter never writes PlayerPrefs; call SetVolume with save_settings to persist
			// the level.
			set { SetVolume(value); }
		}

		public void SetVolume(float volume, bool save_settings = false)
		{
			if (save_settings)
			{
				PlayerPrefs.SetFloat(settings_volume_pref + stream_type_name, volume);
				NextFrameCall.SavePrefs();
			}
			// Listeners get the multiplied level and run before the field changes, so reading
			// Volume inside a handler still gives the old value.
			if (OnGroupVolumeChanged != null) OnGroupVolumeChanged(volume * group_settings.volume_multiplier);
			this.volume = volume;
		}

		public float VolumeMultiplierForStreams()
		{
			return volume * group_settings.volume_multiplier;
		}

		public bool Solo
		{
			get { return solo_playing; }
		}
	}

	public class WaitForEndAudioSource : System.Collections.IEnumerator
	{
		readonly AudioSource source;
		public WaitForEndAudioSource(AudioSource source)
		{
			this.source = source;
		}

		public object Current { get { return null; } }

		public bool MoveNext()
		{
			// Keeps a coroutine waiting while the source plays and until its position returns to
			// zero, so a paused source still counts as unfinished.
			return source.isPlaying || source.timeSamples != 0;
		}

		public void Reset()
		{
		}
	}
}
