// Stand-in for DOTween's shortcut extensions (DOScale, DOAnchorPos, DOLocalMove*, DOMove,
// DOPunchScale, DOLocalRotate, DOKill), its settings extensions (SetDelay, SetEase, From, SetUpdate, OnStart,
// OnComplete, OnKill) and the DOTween class (Sequence, To, Kill).
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // A tween of one value from its start (read when the tween starts) to its end value.
    public sealed class TweenerCore<T> : Tweener
    {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        T startValue, endValue;
        bool isFrom;

        internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            TweenManager.Add(this);
            // A zero-length tween sets its value at once; it completes (and calls back) on the next update.
            if (duration <= 0f) setter(endValue);
        }

        // The target jumps to the given value now and tweens back to where it was.
        internal override void MakeFrom()
        {
            if (isFrom) return;
            isFrom = true;
            startValue = endValue;
            endValue = getter();
            setter(startValue);
        }

        internal override void Startup() { if (!isFrom) startValue = getter(); }

        internal override void Apply(float easedT) { setter(lerp(startValue, endValue, easedT)); }
    }
}

namespace DG.Tweening
{
    public static class DOTween
    {
        public static DG.Tweening.Sequence Sequence()
        {
            DG.Tweening.Sequence s = new DG.Tweening.Sequence();
            TweenManager.Add(s);
            return s;
        }

        /// <summary>
        /// DOTween has To overloads for many value types. This stub has only the Vector2 one.
        /// </summary>
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2>(null, getter, setter, endValue, duration, Lerp.V2);
        }

        /// <summary>
        /// Kills only tweens whose target is this object. DOTween also kills tweens whose id equals
        /// it.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false) { return TweenManager.Kill(targetOrId, complete); }
    }

    internal static class Lerp
    {
        internal static float F(float a, float b, float t) { return a + (b - a) * t; }
        internal static Vector2 V2(Vector2 a, Vector2 b, float t) { return new Vector2(F(a.x, b.x, t), F(a.y, b.y, t)); }
        internal static Vector3 V3(Vector3 a, Vector3 b, float t) { return new Vector3(F(a.x, b.x, t), F(a.y, b.y, t), F(a.z, b.z, t)); }
        internal static Color C(Color a, Color b, float t) { return new Color(F(a.r, b.r, t), F(a.g, b.g, t), F(a.b, b.b, t), F(a.a, b.a, t)); }
    }

    public static partial class ShortcutExtensions
    {
        internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            return new TweenerCore<T>(target, getter, setter, endValue, duration, lerp);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, new Vector3(endValue, endValue, endValue), duration, Lerp.V3);
        }

        /// <summary>
        /// DOTween's move shortcuts (DOMove, DOLocalMove, DOLocalMoveX/Y, DOAnchorPos) also take an
        /// optional snapping argument. These have none, so values are never snapped to whole
        /// numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp.V3);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp.V3);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localPosition.x, v => { Vector3 p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration, Lerp.F);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localPosition.y, v => { Vector3 p = target.localPosition; p.y = v; target.localPosition = p; }, endValue, duration, Lerp.F);
        }

        // Turns by the shortest way to the given local Euler angles.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            // DOTween's DOLocalRotate takes a RotateMode argument that defaults to Fast. This stub
            // has no such argument, so only that default way of turning is available.
            return Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration,
                (a, b, t) => Lerp.V3(a, a + new Vector3(Mathf.DeltaAngle(a.x, b.x), Mathf.DeltaAngle(a.y, b.y), Mathf.DeltaAngle(a.z, b.z)), t));
        }

        // Shakes the scale by punch around its start, vibrato times, dying out, back to the start at the end.
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 start = target.localScale;
            Tweener t = Make(target, () => 0f, v => target.localScale = start + punch * v, 1f, duration,
                (a, b, x) => x >= 1f ? 0f : Mathf.Sin(x * Mathf.PI * (1 + 2 * Mathf.Max(vibrato, 0) * Mathf.Clamp01(elasticity))) * (1f - x));
            t.ease = Ease.Linear;
            return t;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp.V2);
        }

        // Kills the tweens of this target; with complete, they jump to their end first (and call OnComplete).
        public static int DOKill(this Component target, bool complete = false) { return TweenManager.Kill(target, complete); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.isIndependentUpdate = isIndependentUpdate; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }

        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }
    }
}
