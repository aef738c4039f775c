// A plain stand-in of the engine, not the engine: scenes, serialization attributes, playables and
// timeline tracks, with only the members the project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class PropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// Both bounds are dropped in this stub, while Unity's attribute keeps them as min and max.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene is loaded after one frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            // The name is ignored and no scene is loaded, while Unity loads the named scene.
            return new AsyncOperation(1);
        }
    }
}

namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        GameTime,
        UnscaledGameTime
    }

    public struct FrameData
    {
    }

    public interface IPlayableBehaviour
    {
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
    }

    public struct Playable
    {
        internal IPlayableBehaviour behaviour;

        public static Playable Null { get { return default(Playable); } }
    }

    /// <summary>Play and Stop call the play and pause members of every behaviour made on it.</summary>
    public class PlayableGraph
    {
        internal readonly List<Playable> playables = new List<Playable>();
        DirectorUpdateMode mode = DirectorUpdateMode.GameTime;

        public static PlayableGraph Create()
        {
            return new PlayableGraph();
        }

        public DirectorUpdateMode GetTimeUpdateMode()
        {
            return mode;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            mode = value;
        }

        public void Play()
        {
            foreach (var playable in playables)
                playable.behaviour.OnBehaviourPlay(playable, new FrameData());
        }

        public void Stop()
        {
            foreach (var playable in playables)
                playable.behaviour.OnBehaviourPause(playable, new FrameData());
        }
    }

    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        Playable playable;

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // This stub copies the template only when it implements ICloneable and otherwise makes
            // a fresh T, while Unity copies the template's values. inputCount is ignored here.
            var behaviour = template is ICloneable ? (T)((ICloneable)template).Clone() : new T();
            var result = new ScriptPlayable<T> { playable = new Playable { behaviour = behaviour } };
            graph.playables.Add(result.playable);
            return result;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return playable.playable;
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration { get { return double.PositiveInfinity; } }
    }
}

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
        /// <summary>
        /// This stub has no None, Extrapolation or All members, which Unity's enum has.
        /// </summary>
        Looping = 1,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
        }
    }

    public class TimelineClip
    {
        public Object asset;
        public double clipIn;
        public double timeScale = 1;
        public string displayName;
    }

    public abstract class TrackAsset : ScriptableObject
    {
        protected List<TimelineClip> m_Clips = new List<TimelineClip>();

        public TimelineClip CreateClip<T>() where T : ScriptableObject, new()
        {
            var clip = new TimelineClip { asset = new T() };
            m_Clips.Add(clip);
            return clip;
        }
    }

    public class PlayableTrack : TrackAsset
    {
    }
}
