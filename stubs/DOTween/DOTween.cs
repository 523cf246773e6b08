// Stand-in for the DOTween library (DG.Tweening): tweens and sequences that run with the engine's
// frames, with the shortcuts the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public abstract class Tween
    {
        internal TweenCallback onComplete;
        internal bool relative, killed, started;
        internal float duration, elapsed;
        internal UnityEngine.Object target;

        protected virtual void Begin() { }
        protected virtual void Apply(float t) { }

        /// <summary>Advances the tween; true once it has ended (or was killed).</summary>
        internal virtual bool Advance(float dt)
        {
            if (killed) return true;
            if (!ReferenceEquals(target, null) && target == null) { killed = true; return true; }
            if (!started) { started = true; Begin(); }
            elapsed += dt;
            float t = duration <= 0 ? 1f : Math.Min(1f, elapsed / duration);
            Apply(t);
            if (t < 1f) return false;
            Complete();
            return true;
        }

        internal void Complete()
        {
            if (onComplete != null) Engine.Call(() => onComplete());
        }

        internal virtual void KillNow() => killed = true;
    }

    /// <summary>A tween of one value from its value at the first update to the end value.</summary>
    public class Tweener : Tween
    {
        internal Action begin;
        internal Action<float> apply;
        protected override void Begin() => begin();
        protected override void Apply(float t) => apply(t);
    }

    public class Sequence : Tween
    {
        readonly List<Tween> steps = new List<Tween>();

        public Sequence Append(Tween t)
        {
            DOTween.running.Remove(t);
            steps.Add(t);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            steps.Add(new Tweener { duration = interval, begin = () => { }, apply = _ => { } });
            return this;
        }

        internal override bool Advance(float dt)
        {
            if (killed) return true;
            while (steps.Count > 0)
            {
                if (!steps[0].Advance(dt)) return false;
                steps.RemoveAt(0);
                dt = 0;
            }
            Complete();
            return true;
        }

        internal override void KillNow()
        {
            killed = true;
            foreach (Tween t in steps) t.KillNow();
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> running = new List<Tween>();

        static DOTween() { Engine.tweenPhase += Update; }

        static void Update()
        {
            foreach (Tween t in running.ToList())
                if (t.Advance(Time.deltaTime)) running.Remove(t);
        }

        internal static T Add<T>(T t) where T : Tween
        {
            running.Add(t);
            return t;
        }

        public static Sequence Sequence() => Add(new Sequence());

        internal static Tweener To(UnityEngine.Object target, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration)
        {
            Vector3 start = default;
            Tweener tw = new Tweener { target = target, duration = duration };
            tw.begin = () => { start = get(); if (tw.relative) end += start; };
            tw.apply = t => set(t >= 1f ? end : start + (end - start) * t);
            return Add(tw);
        }

        internal static Tweener To(UnityEngine.Object target, Func<float> get, Action<float> set, float end, float duration) =>
            To(target, () => new Vector3(get(), 0, 0), v => set(v.x), new Vector3(end, 0, 0), duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        /// <summary>The end value is added to the start value.</summary>
        public static T SetRelative<T>(this T t) where T : Tween { t.relative = true; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween without completing it; safe on null.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            t.KillNow();
            DOTween.running.Remove(t);
            if (complete) t.Complete();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform tr, Vector3 end, float duration, bool snapping = false) =>
            DOTween.To(tr, () => tr.position, v => tr.position = v, end, duration);
        public static Tweener DOMoveZ(this Transform tr, float end, float duration, bool snapping = false) =>
            DOTween.To(tr, () => tr.position.z, z => { Vector3 p = tr.position; p.z = z; tr.position = p; }, end, duration);
        public static Tweener DOLocalMove(this Transform tr, Vector3 end, float duration, bool snapping = false) =>
            DOTween.To(tr, () => tr.localPosition, v => tr.localPosition = v, end, duration);
        public static Tweener DOLocalMoveX(this Transform tr, float end, float duration, bool snapping = false) =>
            DOTween.To(tr, () => tr.localPosition.x, x => tr.localPosition = new Vector3(x, tr.localPosition.y, tr.localPosition.z), end, duration);
        public static Tweener DOLocalMoveY(this Transform tr, float end, float duration, bool snapping = false) =>
            DOTween.To(tr, () => tr.localPosition.y, y => tr.localPosition = new Vector3(tr.localPosition.x, y, tr.localPosition.z), end, duration);
        public static Tweener DOScale(this Transform tr, float end, float duration) =>
            DOTween.To(tr, () => tr.localScale, v => tr.localScale = v, new Vector3(end, end, end), duration);
        /// <summary>Moves the Euler angles; with SetRelative they are added to the start angles.</summary>
        public static Tweener DORotate(this Transform tr, Vector3 end, float duration, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(tr, () => tr.eulerAngles, v => tr.eulerAngles = v, end, duration);
        public static Tweener DOFade(this CanvasGroup cg, float end, float duration) =>
            DOTween.To(cg, () => cg.alpha, a => cg.alpha = a, end, duration);
        public static Tweener DOFade(this Image img, float end, float duration) =>
            DOTween.To(img, () => img.color.a, a => { Color c = img.color; c.a = a; img.color = c; }, end, duration);
    }
}
