// Stand-in for DOTween (DG.Tweening): DelayedCall, DOMove, DOMoveY, DORotate, DOLocalRotate,
// CanvasGroup.DOFade, sequences, eases, loops, SetLink and OnComplete. Tweens run on scaled time
// and start from the target's value at their first update; DelayedCall ignores the time scale
// unless told otherwise.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutCubic }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public class Tween
    {
        internal static readonly List<Tween> active = new List<Tween>();

        internal float duration;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        internal LoopType loopType;
        internal TweenCallback onComplete;
        internal GameObject link;
        internal bool ignoreTimeScale;
        internal Action begin;
        internal Action<float> apply;
        double elapsed;
        bool started, finished;

        internal Tween() { active.Add(this); }

        internal void Step(float scaled, float unscaled) => GoTo(elapsed + (ignoreTimeScale ? unscaled : scaled));

        /// <summary>Moves the tween to a time from its start; completes it at its end.</summary>
        internal virtual void GoTo(double time)
        {
            if (finished) return;
            if (link is object && link == null) { Kill(); return; }
            if (!started) { started = true; begin?.Invoke(); }
            elapsed = time;
            bool end = loops >= 0 && elapsed + 1e-6 >= duration * loops;
            double local = end ? duration : duration <= 0 ? 0 : elapsed % duration;
            int loop = end ? loops - 1 : duration <= 0 ? 0 : (int)(elapsed / duration);
            float t = duration <= 0 ? 1f : (float)(local / duration);
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1f - t;
            apply?.Invoke(Eased(t));
            if (end)
            {
                Kill();
                PlayerLoop.Guard(() => onComplete?.Invoke());
            }
        }

        internal void Kill()
        {
            finished = true;
            active.Remove(this);
        }

        float Eased(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                default: return 1 - (1 - t) * (1 - t);
            }
        }
    }

    public class Tweener : Tween { }

    public class Sequence : Tween
    {
        readonly List<(double start, Tween tween)> parts = new List<(double, Tween)>();
        double lastStart;

        /// <summary>
        /// A Sequence has no apply step, so SetEase on one changes nothing: its children run at
        /// their own pace. DOTween eases the whole sequence timeline.
        /// </summary>
        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t)
        {
            active.Remove(t);
            lastStart = duration;
            parts.Add((lastStart, t));
            duration = Math.Max(duration, (float)(lastStart + t.duration * Math.Max(1, t.loops)));
            return this;
        }

        public Sequence Join(Tween t)
        {
            active.Remove(t);
            parts.Add((lastStart, t));
            duration = Math.Max(duration, (float)(lastStart + t.duration * Math.Max(1, t.loops)));
            return this;
        }

        /// <summary>
        /// Children get the sequence's total time, not its time within the current loop, and a
        /// child stays finished after its end. With SetLoops above 1, children therefore play only
        /// in the first loop. DOTween replays them on each loop.
        /// </summary>
        internal override void GoTo(double time)
        {
            foreach (var (start, tween) in parts.ToArray())
                if (time >= start) tween.GoTo(Math.Min(time - start, tween.duration * Math.Max(1, tween.loops)));
            base.GoTo(time);
        }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true) =>
            new Tween { duration = delay, ease = Ease.Linear, onComplete = callback, ignoreTimeScale = ignoreTimeScale };
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        /// <summary>Kills the tween when the object is destroyed.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween { t.link = gameObject; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        static Tweener To(float duration, Action begin, Action<float> apply) => new Tweener { duration = duration, begin = begin, apply = apply };

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return To(duration, () => from = target.position, t => target.position = Vector3.Lerp(from, endValue, t));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            Vector3 from = default;
            return To(duration, () => from = target.position, t => target.position = new Vector3(target.position.x, from.y + (endValue - from.y) * t, target.position.z));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode, false);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode, true);

        static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            Quaternion from = default;
            Vector3 fromEuler = default;
            void Set(Quaternion q) { if (local) target.localRotation = q; else target.rotation = q; }
            return To(duration, () =>
            {
                from = local ? target.localRotation : target.rotation;
                fromEuler = from.eulerAngles;
            }, t =>
            {
                switch (mode)
                {
                    case RotateMode.LocalAxisAdd: Set(from * Quaternion.Euler(endValue * t)); break;
                    case RotateMode.FastBeyond360: Set(Quaternion.Euler(Vector3.Lerp(fromEuler, endValue, t))); break;
                    default: Set(Quaternion.Slerp(from, Quaternion.Euler(endValue), t)); break;
                }
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0;
            return To(duration, () => from = target.alpha, t => target.alpha = from + (endValue - from) * t);
        }
    }
}
