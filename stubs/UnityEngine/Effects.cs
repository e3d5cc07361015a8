// Stand-in for the Unity engine (UnityEngine): particles, animation and audio components (they hold their settings and state; nothing is drawn or heard), and AnimationCurve.
namespace UnityEngine
{
    /// <summary>Holds its settings; Play and Pause only change isPlaying (no particles exist).</summary>
    public class ParticleSystem : Component
    {
        public struct TrailModule
        {
            public bool enabled { get; set; }
        }

        public bool enableEmission { get; set; } = true;
        public float emissionRate { get; set; } = 10f;
        public float playbackSpeed { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public float startLifetime { get; set; } = 5f;
        public TrailModule trails { get; set; }
        public bool isPlaying { get; private set; } = true;

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Clear() { }
        public void Emit(int count) { }
        public void Simulate(float t, bool withChildren, bool restart) => isPlaying = false;
    }

    /// <summary>Holds its speed; triggers change nothing (there are no animations).</summary>
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public void SetTrigger(string name) { }
        public void ResetTrigger(string name) { }
    }

    public enum WrapMode { Default = 0, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public enum PlayMode { StopAll = 4 }

    public enum QueueMode { CompleteOthers = 0 }

    /// <summary>There are no animation clips: cross-fading does nothing.</summary>
    public class Animation : Behaviour
    {
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { }
        public void CrossFadeQueued(string animation, float fadeLength, QueueMode queue, PlayMode mode) { }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Values by time through keyframes, straight lines between them, flat before the first and after the last.</summary>
    public class AnimationCurve
    {
        public Keyframe[] keys { get; set; }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time <= b.time) return b.time > a.time ? a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time) : b.value;
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AudioClip : Object
    {
        /// <summary>Length in seconds.</summary>
        public float length { get; set; }
    }

    /// <summary>Holds its clip and settings; Play and Stop only change isPlaying.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }
}
