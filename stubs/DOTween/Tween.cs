// Stand-in for DOTween's Tween, Tweener and Sequence: tweens that move their target over frames of the engine loop,
// with delay, ease, From, unscaled update, OnStart/OnComplete/OnKill callbacks, Kill and nested sequences.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Unset, Linear, OutQuad, OutBack, OutElastic }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, position = -1f;
        internal Ease ease = Ease.OutQuad;
        internal bool isIndependentUpdate, started, completed, killed, playing = true;
        internal Sequence parent;
        internal TweenCallback onStart, onComplete, onKill;

        // The whole length: the delay and the tween itself.
        internal float FullDuration { get { return delay + duration; } }

        public void Play() { playing = true; }

        public void Kill(bool complete = false)
        {
            if (killed) return;
            if (complete) Goto(FullDuration);
            if (killed) return;
            killed = true;
            TweenManager.Remove(this);
            if (onKill != null) onKill();
        }

        // Moves the tween to the given time since it began (its delay included), applying its value and firing its
        // callbacks; a tween that reaches its end completes and, when not inside a sequence, is killed.
        internal void Goto(float time)
        {
            if (killed) return;
            position = time;
            float p = time - delay;
            if (p < 0f) return;
            if (!started)
            {
                started = true;
                Startup();
                if (onStart != null) onStart();
            }
            bool end = p >= duration;
            if (end && completed) return;
            Apply(end ? 1f : Easing.Evaluate(ease, p / duration));
            if (end && !completed)
            {
                completed = true;
                if (onComplete != null) onComplete();
                if (parent == null) Kill();
            }
        }

        internal abstract void Startup();
        internal abstract void Apply(float easedT);
    }

    public abstract class Tweener : Tween
    {
        internal abstract void MakeFrom();
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> children = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) { return Insert(duration, t); }

        public Sequence Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            t.parent = this;
            children.Add(new KeyValuePair<float, Tween>(atPosition, t));
            duration = Mathf.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        internal override void Startup() { }

        // Children run on the sequence's own clock, each from its insertion time.
        internal override void Apply(float easedT)
        {
            float local = duration * easedT;
            foreach (KeyValuePair<float, Tween> child in children.ToArray())
                child.Value.Goto(local - child.Key);
        }
    }

    internal static class Easing
    {
        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutBack:
                    const float s = 1.70158f;
                    t -= 1f;
                    return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.OutElastic:
                    if (t <= 0f || t >= 1f) return t;
                    const float period = 0.3f;
                    return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period) + 1f;
                default: return -t * (t - 2f);
            }
        }
    }

    // Runs the live top-level tweens each frame, from an updater component on a hidden DontDestroyOnLoad object.
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenUpdater updater;

        internal static void Add(Tween t)
        {
            if (updater == null)
            {
                GameObject go = new GameObject("[DOTween]");
                Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenUpdater>();
                tweens.Clear();
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) { tweens.Remove(t); }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
                if (target != null && ReferenceEquals(t.target, target)) { t.Kill(complete); count++; }
            return count;
        }

        internal static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.killed || !t.playing) continue;
                // A target destroyed meanwhile ends its tweens silently, as in DOTween's safe mode.
                if (t.target is Object o && o == null) { t.Kill(); continue; }
                t.Goto(Mathf.Max(t.position, 0f) + (t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime));
            }
        }
    }

    internal class DOTweenUpdater : MonoBehaviour
    {
        void Update() { TweenManager.Update(); }
    }
}
