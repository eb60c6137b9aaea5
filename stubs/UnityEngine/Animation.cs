// Stand-in for Unity's animation types (Animator, Animation, AnimationCurve, Gradient, ParticleSystem): holders that keep their values;
// Animator/Animation track the state they were told to play, and curves and gradients evaluate for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }
        public int shortNameHash { get { return Animator.StringToHash(stateName ?? ""); } }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + stateName); } }
        public bool IsName(string name) { return name == stateName || name == "Base Layer." + stateName; }
        /// <summary>
        /// This stub always returns false, while Unity compares the state's tag.
        /// </summary>
        public bool IsTag(string tag) { return false; }
    }

    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }

    // Keeps parameters and the state last played. A played state lasts ClipLength seconds; then, if
    // NextStates names a following state (as a controller's exit transition would), it moves there.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly Dictionary<int, string> states = new Dictionary<int, string>();
        readonly Dictionary<int, double> stateStart = new Dictionary<int, double>();

        public float ClipLength = 0f;
        public Dictionary<string, string> NextStates = new Dictionary<string, string>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool applyRootMotion { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        /// <summary>
        /// This stub always reports an initialized Animator with one layer, whatever controller is
        /// set.
        /// </summary>
        public bool isInitialized { get { return true; } }
        public int layerCount { get { return 1; } }

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        string Current(int layer)
        {
            if (!states.TryGetValue(layer, out string s)) return null;
            while (s != null && NextStates.TryGetValue(s, out string next) && Time.realtime - stateStart[layer] >= ClipLength / Math.Max(speed, 1e-6f))
            {
                stateStart[layer] += ClipLength;
                states[layer] = s = next;
            }
            return s;
        }

        public void Play(string stateName) { Play(stateName, 0, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        /// <summary>
        /// normalizedTime is ignored: the state always starts from the beginning, while Unity
        /// starts it at that point.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            states[layer] = stateName;
            stateStart[layer] = Time.realtime;
        }
        /// <summary>
        /// This overload does nothing in this stub, while Unity plays the hashed state.
        /// </summary>
        public void Play(int stateNameHash, int layer = 0, float normalizedTime = 0f) { }
        /// <summary>
        /// The CrossFade overloads switch at once, with no blend, and ignore the offset.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, 0, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = 0) { Play(stateName, layer, 0f); }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            string s = Current(layerIndex);
            if (s == null) return new AnimatorClipInfo[0];
            return new[] { new AnimatorClipInfo { clip = new AnimationClip { name = s, length = ClipLength }, weight = 1f } };
        }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string s = Current(layerIndex);
            float elapsed = s == null ? 0 : (float)(Time.realtime - stateStart[layerIndex]);
            return new AnimatorStateInfo { stateName = s, length = ClipLength, speed = speed, normalizedTime = ClipLength > 0 ? elapsed / ClipLength : 1f };
        }
        /// <summary>
        /// This stub never reports a next state or a transition, and HasState is true for any id;
        /// Unity checks the controller.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }
        public bool HasState(int layerIndex, int stateID) { return true; }

        /// <summary>
        /// Parameters set by id are stored under "#" and the id, apart from parameters set by name.
        /// So SetBool("x", true) followed by GetBool(StringToHash("x")) gives false here, while in
        /// Unity both address the same parameter. Triggers also stay set until ResetTrigger, since
        /// no transition consumes them.
        /// </summary>
        public void SetTrigger(string name) { parameters[name] = true; }
        public void SetTrigger(int id) { parameters["#" + id] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void ResetTrigger(int id) { parameters["#" + id] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetBool(int id, bool value) { parameters["#" + id] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public bool GetBool(int id) { return GetBool("#" + id); }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetInteger(int id, int value) { parameters["#" + id] = value; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out object v) && v is int i ? i : 0; }
        public int GetInteger(int id) { return GetInteger("#" + id); }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public void SetFloat(int id, float value) { parameters["#" + id] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
        public float GetFloat(int id) { return GetFloat("#" + id); }
        public void Rebind() { states.Clear(); }
        /// <summary>
        /// This method does nothing in this stub, while Unity advances the Animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
    }

    // Legacy Animation: plays a clip for its length (0 ends at once) and holds its states.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly Dictionary<string, AnimationState> stateTable = new Dictionary<string, AnimationState>();
        string playing;
        double playStart;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

        public AnimationState this[string name] { get { return State(name); } }
        AnimationState State(string name)
        {
            if (name == null) return null;
            if (!stateTable.TryGetValue(name, out AnimationState s))
                stateTable[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name } };
            return s;
        }

        public bool isPlaying { get { return playing != null && IsPlaying(playing); } }
        public bool IsPlaying(string name)
        {
            if (playing != name || name == null) return false;
            AnimationState s = State(name);
            return s.wrapMode == WrapMode.Loop || wrapMode == WrapMode.Loop || Time.timeValue - playStart < s.length;
        }
        public bool Play() { return Play(clip != null ? clip.name : "default"); }
        public bool Play(string animation) { playing = animation; playStart = Time.timeValue; State(animation).enabled = true; return true; }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation, PlayMode mode) { return Play(animation); }
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        /// <summary>
        /// The clip starts at once instead of waiting for the current clip to finish.
        /// </summary>
        public AnimationState PlayQueued(string animation) { Play(animation); return State(animation); }
        public void Stop() { playing = null; }
        public void Stop(string name) { if (playing == name) playing = null; }
        /// <summary>
        /// Rewind and Sample do nothing in this stub.
        /// </summary>
        public void Rewind() { }
        public void Sample() { }
        public void AddClip(AnimationClip clip, string newName) { stateTable[newName] = new AnimationState { name = newName, clip = clip }; }
        public void RemoveClip(string clipName) { stateTable.Remove(clipName); }
        public AnimationClip GetClip(string name) { return stateTable.TryGetValue(name, out AnimationState s) ? s.clip : null; }
        public int GetClipCount() { return stateTable.Count; }
        public IEnumerator GetEnumerator() { return stateTable.Values.ToList().GetEnumerator(); }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    [Serializable]
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    // A curve of Hermite segments between its keys, clamped outside them.
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> keyList = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get { return keyList.ToArray(); } set { keyList = (value ?? new Keyframe[0]).OrderBy(k => k.time).ToList(); } }
        public int length { get { return keyList.Count; } }
        public Keyframe this[int index] { get { return keyList[index]; } }
        public WrapMode preWrapMode { get; set; }
        public WrapMode postWrapMode { get; set; }

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
        public int AddKey(Keyframe key)
        {
            keyList.Add(key);
            keyList = keyList.OrderBy(k => k.time).ToList();
            return keyList.IndexOf(key);
        }
        public void RemoveKey(int index) { keyList.RemoveAt(index); }
        public void MoveKey(int index, Keyframe key) { keyList[index] = key; keyList = keyList.OrderBy(k => k.time).ToList(); }

        /// <summary>
        /// preWrapMode and postWrapMode are ignored. Times before the first key or after the last
        /// always return that key's value, while Unity applies the wrap mode.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keyList.Count == 0) return 0f;
            if (time <= keyList[0].time) return keyList[0].value;
            Keyframe last = keyList[keyList.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keyList[i].time < time) i++;
            Keyframe a = keyList[i - 1], b = keyList[i];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, s), new Keyframe(timeEnd, valueEnd, s, 0));
        }
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));
        }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
        {
            return new AnimationCurve(new Keyframe(timeStart, value, 0, 0), new Keyframe(timeEnd, value, 0, 0));
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    // Blends its colour keys and alpha keys linearly.
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public GradientMode mode { get; set; }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        static float Blend<T>(T[] keys, Func<T, float> time, Func<T, float> value, float t, bool fixedMode)
        {
            var ks = keys.OrderBy(time).ToArray();
            if (ks.Length == 0) return 1f;
            if (t <= time(ks[0])) return value(ks[0]);
            for (int i = 1; i < ks.Length; i++)
                if (t <= time(ks[i]))
                {
                    if (fixedMode) return value(ks[i]);
                    float a = time(ks[i - 1]), b = time(ks[i]);
                    return Mathf.Lerp(value(ks[i - 1]), value(ks[i]), b > a ? (t - a) / (b - a) : 1f);
                }
            return value(ks[ks.Length - 1]);
        }

        public Color Evaluate(float time)
        {
            bool f = mode == GradientMode.Fixed;
            return new Color(
                Blend(colorKeys, k => k.time, k => k.color.r, time, f),
                Blend(colorKeys, k => k.time, k => k.color.g, time, f),
                Blend(colorKeys, k => k.time, k => k.color.b, time, f),
                Blend(alphaKeys, k => k.time, k => k.alpha, time, f));
        }
    }

    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    // Keeps its settings and whether it plays; no particles are simulated.
    public sealed class ParticleSystem : Component
    {
        internal class Settings
        {
            public float simulationSpeed = 1f, duration = 5f;
            public int maxParticles = 1000;
            public bool loop = true, playOnAwake = true, emissionEnabled = true;
            public MinMaxCurve startSize = 1f, startLifetime = 5f, startSpeed = 5f, rateOverTime = 10f;
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        }
        internal readonly Settings settings = new Settings();
        bool playing, paused;

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; this.constant = constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; this.curve = curve; }
            public float Evaluate(float time) { return mode == ParticleSystemCurveMode.TwoConstants ? constantMax : mode == ParticleSystemCurveMode.Curve ? curveMultiplier * curve.Evaluate(time) : constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public MinMaxGradient(Color color) : this() { this.color = color; colorMax = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
        }

        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
        }

        public MainModule main { get { return new MainModule(settings); } }
        public EmissionModule emission { get { return new EmissionModule(settings); } }
        public bool isPlaying { get { return playing && !paused; } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !playing; } }
        public bool isEmitting { get { return isPlaying && settings.emissionEnabled; } }
        /// <summary>
        /// No particles exist here: the count is always 0, Clear, Emit and Simulate do nothing, and
        /// time only stores its value.
        /// </summary>
        public int particleCount { get { return 0; } }
        public float time { get; set; }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { playing = true; paused = false; }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { paused = true; }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { playing = false; paused = false; }
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Emit(int count) { }
        public void Simulate(float t) { }
        /// <summary>
        /// This stub ties IsAlive to isPlaying, so a paused or stopped system reads as dead. Unity
        /// reports true while any particle is still alive.
        /// </summary>
        public bool IsAlive() { return isPlaying; }
        public bool IsAlive(bool withChildren) { return isPlaying; }
    }
}
