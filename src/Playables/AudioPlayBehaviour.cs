using System;
using UnityEngine.Playables;

namespace OBTAVEL.Playables
{
    /// <summary>
    /// A playable behaviour that holds the audio handler of a clip.
    /// </summary>
    [Serializable]
    public class AudioPlayBehaviour : IPlayableBehaviour, ICloneable
    {
        //Unity serialization
        public Audio.AudioHandler stream = new Audio.AudioHandler();

        private Audio.PlayingSound playing;

        public object Clone()
        {
            // Shallow copy: the clone and the template share one AudioHandler, so group, pitch and
            // clip settings are common to both.
            return this.MemberwiseClone();
        }

        public void OnBehaviourPlay(Playable playable, FrameData info)
        {
            playing = stream.Start();
        }

        /// <summary>
        /// Called when the clip pauses or ends, and when the graph stops.
        /// </summary>
        public void OnBehaviourPause(Playable playable, FrameData info)
        {
            if (playing != null)
            {
                playing.Stop();
                playing = null;
            }
        }
    }
}
