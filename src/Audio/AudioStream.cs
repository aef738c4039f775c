/*
 * Drives one AudioSource through a single clip or a timed sequence of clips, and ties it to an
 * AudioStreamContainer while busy. Play copies the handler's pitch, mixer group, pause and loop
 * settings onto the source, subscribes to the container's stop, volume, mute and playing-query
 * events, then starts either the source directly or a PlaySequence coroutine. Playback ends in
 * Stop, reached from the stop monitor, the end of a sequence, a container stop request or a
 * caller. Stop halts the coroutines, unsubscribes, hands the stream to the container through
 * EnqueueStream and fires OnComplete once. The source volume is the stream's own volume times the
 * group multiplier.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

namespace OBTAVEL.Audio
{
    /// <summary>
    /// An object to manage the playback of sounds and music, using AudioSource
    /// </summary>
    public sealed class AudioStream : IAudioStream
    {
        /// <summary>
        /// Set once in the constructor; if the source is destroyed later, Play and Stop log and
        /// return.
        /// </summary>
        private AudioSource src;
        /// <summary>
        /// Group this stream is subscribed to while busy; null when idle.
        /// </summary>
        private AudioStreamContainer container;

        private bool paused = false;
        /// <summary>
        /// True from Play until Stop; IsPlaying and timeLeft read it, and Stop does nothing while
        /// it is false.
        /// </summary>
        private bool busy = false;
        private bool mute_self = false;
        /// <summary>
        /// The handler's managed_call_stop of the last single-clip Play: when false, un-looping
        /// starts no stop monitor either.
        /// </summary>
        private bool managed_call_stop = true;

        /// <summary>
        /// Coroutine that calls Stop when a non-looping single clip ends; StartSoundStopMonitor
        /// keeps it to one at a time.
        /// </summary>
        private Coroutine sound_stop_monitor;
        /// <summary>
        /// Set by the sequence Play and cleared by Stop; IsSequence tests it.
        /// </summary>
        private Coroutine sequence_playing;
        
        private Coroutine smooth_volume_change_action;

        /// <summary>
        /// Each Play replaces it rather than adding to it; Stop clears it before invoking, so it
        /// fires at most once per playback.
        /// </summary>
        public event Action OnComplete;

        /// <summary>
        /// Volume requested by the handler, before the group multiplier is applied.
        /// </summary>
        private float volume_self = 1f;

        /// <summary>
        /// Throws ArgumentNullException for a null or destroyed source; playOnAwake is turned off
        /// so the source stays silent until Play.
        /// </summary>
        public AudioStream(AudioSource src)
        {
            if (src)
            {
                this.src = src;
                this.src.playOnAwake = false;
            }
            else
            {
                throw new ArgumentNullException("AudioStream is created with null AudioSource");
            }
        }

        internal void Play(AudioClip clip, Action on_stop_callback, AudioStreamContainer container, AudioHandler handler)
        {
            // Both guards return before busy is set, so a failed Play leaves the stream idle and
            // the callback unfired.
            if (!clip)
            {
                LogMessage("Play is called null AudioClip", true);
                return;
            }

            if (!this.src)
            {
                LogMessage("Play is called on null AudioSource", true);
                return;
            }
            
            LogMessage("Playing " + clip.name);

            // The assignment drops any callback left from an earlier playback.
            this.OnComplete = on_stop_callback;

            this.src.pitch = handler.pitch;
            this.src.outputAudioMixerGroup = handler.mixer_group;
            this.src.ignoreListenerPause = handler.ignore_pause;

            // Starts with the group's mute; mute_self is reset so later group mute changes apply.
            this.src.mute = container.IsMuted();
            this.src.loop = handler.Loop();
            this.mute_self = false;
            this.managed_call_stop = handler.managed_call_stop;

            busy = true;

            this.src.clip = clip;



            // The offset wraps by clip length: a start_time of 5 on a 2 s clip starts at 1 s.
            if (handler.start_time > 0)
            {
                this.src.time = handler.start_time % clip.length;
            }
            else
            {
                this.src.time = 0;
            }

            // Subscribing before setting volume lets the volume setter apply the container's
            // multiplier.
            Subscribe(container);
            this.volume = handler.volume;

            this.src.Play();

            // Looping and unmanaged sounds get no monitor and keep playing until something stops
            // them.
            if (!handler.Loop() && handler.managed_call_stop)
            {
                StartSoundStopMonitor();
            }
        }

        internal void Play(AudioClip[] clips, Action on_stop_callback, AudioStreamContainer container, AudioHandler handler)
        {
            if (clips == null || clips.Length == 0)
            {
                LogMessage("Play is called null AudioClip", true);
                return;
            }

            if (!this.src)
            {
                LogMessage("Play is called on null AudioSource", true);
                return;
            }

            if (OBTAVELSettings.settings.audio_controller_debug)
            {
                LogMessage("Playing sequence " + Utils.ConvertToString(clips));
            }

            this.OnComplete = on_stop_callback;

            this.src.ignoreListenerPause = handler.ignore_pause;
            this.src.outputAudioMixerGroup = handler.mixer_group;
            this.src.pitch = handler.pitch;
            
            this.src.mute = container.IsMuted();
            // Looping is forced off so each clip in the sequence plays once.
            this.src.loop = false;
            this.src.time = 0;
            busy = true;
            mute_self = false;

            Subscribe(container);
            this.volume = handler.volume;

            sequence_playing = CoroutineHandler.Start(PlaySequence(clips, handler.intervals));
        }

        /// <summary>
        /// Before clip i it waits intervals[i], in real time when the source ignores listener pause
        /// and in scaled time otherwise. A null clip is skipped, but its interval is still waited.
        /// After the last clip, Stop runs and fires the completion callback.
        /// </summary>
        private IEnumerator PlaySequence(AudioClip[] clips, float[] intervals)
        {
            for (int i = 0; i < clips.Length; i++)
            {
                if (intervals != null && intervals.Length > i)
                {
                    if (this.ignoreListenerPause)
                        yield return new WaitForSecondsRealtime(intervals[i]);
                    else
                        yield return new WaitForSeconds(intervals[i]);
                }

                if (clips[i])
                {
                    this.src.clip = clips[i];
                    this.src.Play();

                    yield return new WaitForEndAudioSource(this.src);
                }
            }
            
            Stop();
        }

        public bool ignoreListenerPause
        {
            get
            {
                return this.src.ignoreListenerPause;
            }
        }
        
        /// <summary>
        /// Only the current clip counts, not the rest of a sequence: a 10 s clip at time 4 with
        /// pitch 2 gives 3 s.
        /// </summary>
        public float timeLeft
        {
            get
            {
                if (!busy)
                    return 0;
                
                // We are waiting for current clip: the clip time left, played at the pitch
                return (this.src.clip.length - this.src.time) / this.src.pitch;
            }
        }

        /// <summary>
        /// Without a container the value goes straight to the source. With one, an own volume of
        /// 0.5 and a multiplier of 0.8 give the source 0.4.
        /// </summary>
        public float volume
        {
            set
            {
                this.volume_self = value;

                if (this.container == null)
                {
                    this.src.volume = this.volume_self;
                }
                else
                {
                    this.src.volume = this.container.VolumeMultiplierForStreams() * this.volume_self;
                }
            }
        }

        public float pitch
        {
            set
            {
                this.src.pitch = value;
            }
        }

        public bool loop
        {
            set
            {


                // Changes during a sequence are ignored. For a single clip, looping removes the
                // stop monitor and un-looping restores it, unless the caller stops the sound.
                if (this.IsPlaying())
                {
                    if (!this.IsSequence())
                    {
                        //we are allowed to set looping for seamless playback
                        this.src.loop = value;
                    
                        if (this.src.loop)
                        {
                            KillSoundStopMonitor();
                        }
                        else
                        {
                            ResumeSoundStopMonitor();
                        }
                    }
                }
                else
                {
                    this.src.loop = value;
                }
            }
        }

        public AudioMixerGroup outputMixerGroup
        {
            set { this.src.outputAudioMixerGroup = value; }
        }

        public bool IsSequence()
        {
            return sequence_playing != null;
        }

        /// <summary>
        /// Return true if source is busy and plays custom sound now
        /// </summary>
        /// <returns> true, if source busy, else - false</returns>
        public bool IsPlaying()
        {
            return busy;
        }

        /// <summary>
        /// Return true if the current clip of the source has the given name
        /// </summary>
        /// <param name="snd_name">A string containing the name of the desired sound</param>
        /// <returns> true, if the name matches, else - false</returns>
        public bool IsPlaying(string snd_name)
        {
            // Exact, case-sensitive match, and an empty clip slot gives an empty name; StopByName,
            // by contrast, ignores case.
            return GetClipName().Equals(snd_name);
        }

        
        /// <summary>
        /// Handler for the container's playing query: counts this stream when it is busy and the
        /// name is empty or matches.
        /// </summary>
        private void IsPlaying(string snd_name, ref int counter)
        {
            if (this.IsPlaying())
            {
                if (string.IsNullOrEmpty(snd_name) || IsPlaying(snd_name))
                {
                    counter++;
                }
            }
        }


        /// <summary>
        /// Unsubscribes first, so the stream is attached to at most one container and each handler
        /// is registered once.
        /// </summary>
        private void Subscribe(AudioStreamContainer container)
        {
            Unsubscribe();

            if (OBTAVELSettings.settings.audio_controller_debug)
            {
                LogMessage("Subscribe stream " + this.GetName() + " [" + GetClipName() + "]");
            }

            this.container = container;
            container.OnStopSound += this.StopByName;
            container.OnGroupVolumeChanged += this.OnGroupVolumeChanged;
            container.OnGroupMuted += this.OnGroupMuted;
            container.OnSoundPlayingRequest += this.IsPlaying;
        }

        /// <summary>
        /// Besides removing the handlers, it hands this stream to the container's EnqueueStream
        /// before dropping the container.
        /// </summary>
        private void Unsubscribe()
        {
            if (this.container != null)
            {
                if (OBTAVELSettings.settings.audio_controller_debug)
                {
                    LogMessage("Unsubscripted stream " + this.GetName() + " [" + GetClipName() + "]");
                }

                container.OnStopSound -= this.StopByName;
                container.OnGroupVolumeChanged -= this.OnGroupVolumeChanged;
                container.OnGroupMuted -= this.OnGroupMuted;
                container.OnSoundPlayingRequest -= this.IsPlaying;
                container.EnqueueStream(this);
                this.container = null;
            }
        }

        private void KillSoundStopMonitor()
        {
            CoroutineHandler.Stop(sound_stop_monitor);
            sound_stop_monitor = null;
        }

        /// <summary>
        /// Restarts the monitor only for a managed, busy, single, non-looping clip, the same
        /// condition Play uses.
        /// </summary>
        private void ResumeSoundStopMonitor()
        {
            if (managed_call_stop && !IsSequence() && IsPlaying() && !this.src.loop && this.src.clip != null)
            {
                StartSoundStopMonitor();
            }
        }

        /// <summary>
        /// A monitor that already exists is kept. When the WaitForEndAudioSource completes, Stop
        /// runs.
        /// </summary>
        private void StartSoundStopMonitor()
        {
            if (sound_stop_monitor == null)
            {
                sound_stop_monitor = CoroutineHandler.Start(new WaitForEndAudioSource(this.src), () => Stop(), false, false);
            }
        }

        /// <summary>
        /// Uses the group's new value directly as the multiplier.
        /// </summary>
        private void OnGroupVolumeChanged(float newGroupVolume)
        {
            this.src.volume = this.volume_self * newGroupVolume;
        }

        /// <summary>
        /// A stream flagged mute_self ignores group mute changes.
        /// </summary>
        private void OnGroupMuted(bool mute)
        {
            if (!this.mute_self)
                this.src.mute = mute;
        }

        /// <summary>
        /// Does nothing when the stream is not busy, so repeated calls have no effect and the
        /// callback runs once.
        /// </summary>
        public void Stop()
        {
            if (!this.src)
            {
                LogMessage("Stop is called on null AudioSource", false);
                return;
            }

            if (this.busy)
            {
                // The coroutines are stopped first so that neither the sequence nor a volume
                // change touches the source after it is released.
                CoroutineHandler.Stop(smooth_volume_change_action);
                CoroutineHandler.Stop(sequence_playing);
                smooth_volume_change_action = null;
                sequence_playing = null;

                Unsubscribe();
                KillSoundStopMonitor();

                // Logged before the clip is cleared, so the name is still available.
                LogMessage("Stop for sound '" + GetClipName() + "' is called");

                this.busy = false;
                this.paused = false;
                this.src.Stop();
                this.src.clip = null;

                // The callback is taken and cleared before it runs, so a callback that plays again
                // on this stream keeps its new OnComplete.
                if (this.OnComplete != null)
                {
                    Action on_end = this.OnComplete;
                    this.OnComplete = null;
                    on_end();
                }
            }
        }

        /// <summary>
        /// Counts each stream it stops, and the name match ignores case.
        /// </summary>
        private void StopByName(string snd_name, ref int counter)
        {
            //snd_name can be null or empty when name is unimportant
            if (string.IsNullOrEmpty(snd_name) || string.Equals(GetClipName(), snd_name, StringComparison.OrdinalIgnoreCase))
            {
                Stop();
                counter++;
            }
        }

        /// <summary>
        /// Return current clip
        /// </summary>
        /// <returns></returns>
        public AudioClip GetClip()
        {
            AudioClip clip = null;
            if (this.src)
            {
                clip = this.src.clip;
            }

            return clip;
        }

        /// <summary>
        /// Return current clip name
        /// </summary>
        /// <returns></returns>
        public string GetClipName()
        {
            string name = "";

            AudioClip clip = this.GetClip();
            if (clip)
            {
                name = clip.name;
            }

            return name;
        }

        /// <summary>
        /// Returns AudioSource name
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // Returns a fixed text instead of throwing when the source is gone.
            if (!this.src)
            {
                return "AudioStream is broken: source is missing";
            }

            return this.src.gameObject.name;
        }

        private static void LogMessage(string msg, bool error = false)
        {
            msg = "AudioStream: " + msg;
            if (error)
            {
                Debug.LogError(msg);
            }
            else if (OBTAVELSettings.settings.audio_controller_debug)
            {
                Debug.Log(msg);
            }
        }

        /// <summary>
        /// False for a null stream or one whose AudioSource has been destroyed, by Unity's object
        /// check.
        /// </summary>
        public static implicit operator bool(AudioStream stream)
        {
            return stream != null && stream.src;
        }
    }
}
