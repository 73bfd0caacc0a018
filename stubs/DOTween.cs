// Stand-in for DOTween: tweens move their value over their duration as the host's frames run,
// end exactly at the end value, then call OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, OutQuad }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public class Tween
    {
        internal Action<float> apply;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;

        public Tween SetEase(Ease e) { ease = e; return this; }
        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }

        float Eased(float t) => ease == Ease.Linear ? t : t * (2 - t);

        /// <summary>Advances the tween; true once it has ended.</summary>
        internal bool Advance(float dt)
        {
            elapsed += dt;
            float t = duration <= 0 ? 1 : Math.Min(1, elapsed / duration);
            apply(t >= 1 ? 1 : Eased(t));
            if (t < 1) return false;
            onComplete?.Invoke();
            return true;
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        static readonly List<Tween> running = new List<Tween>();

        static Tweener Run(float from, float to, Action<float> set, float duration)
        {
            var t = new Tweener { duration = duration };
            t.apply = k => set(k >= 1 ? to : from + (to - from) * k);
            running.Add(t);
            return t;
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            Vector2 from = getter();
            var t = new Tweener { duration = duration };
            t.apply = k => setter(k >= 1 ? endValue : from + (endValue - from) * k);
            running.Add(t);
            return t;
        }

        internal static Tweener To(float from, float to, Action<float> set, float duration) => Run(from, to, set, duration);

        /// <summary>Runs once a frame, from the host's frame loop.</summary>
        internal static void Step()
        {
            foreach (var t in running.ToArray())
                if (t.Advance(Time.deltaTime)) running.Remove(t);
        }

        public static void KillAll() => running.Clear();
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration) =>
            DOTween.To(target.GetFloat(property), endValue, v => target.SetFloat(property, v), duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) =>
            DOTween.To(target.anchoredPosition.x, endValue, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            DOTween.To(target.anchoredPosition.y, endValue, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), duration);
    }
}
