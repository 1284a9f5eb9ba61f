// Stands in for DOTween (the tweening library): linear tweens advanced each frame in scaled time.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal Object target;
        internal float duration, elapsed;
        internal System.Action<float> apply;
        internal TweenCallback onComplete;

        public Tween OnComplete(TweenCallback action) { onComplete = action; return this; }
    }

    public class Tweener : Tween { }

    internal static class TweenRunner
    {
        static readonly List<Tween> tweens = new List<Tween>();

        internal static Tweener Add(Object target, float duration, System.Action<float> apply)
        {
            var t = new Tweener { target = target, duration = duration, apply = apply };
            tweens.Add(t);
            return t;
        }

        internal static void Step(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!t.target) { tweens.Remove(t); continue; }
                t.elapsed += deltaTime;
                bool done = t.elapsed >= t.duration;
                t.apply(done ? 1f : t.elapsed / t.duration);
                if (!done) continue;
                tweens.Remove(t);
                t.onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOColor(this Camera target, Color endValue, float duration)
        {
            var from = target.backgroundColor;
            return TweenRunner.Add(target, duration, f => target.backgroundColor = Color.Lerp(from, endValue, f));
        }

        // A new random offset each frame, added as a change to the current position so other movers are
        // not fought; the last offset is taken back at the end.
        public static Tweener DOShakePosition(this Camera target, float duration, float strength = 3, int vibrato = 10,
            float randomness = 90, bool fadeOut = true)
        {
            // The vibrato and randomness arguments are ignored here, and a new offset is drawn
            // every frame. In DOTween, vibrato sets how many shakes the duration holds and
            // randomness varies their direction.
            var offset = Vector3.zero;
            return TweenRunner.Add(target, duration, f =>
            {
                float s = f >= 1f ? 0f : fadeOut ? strength * (1f - f) : strength;
                var next = new Vector3(Random.Range(-s, s), Random.Range(-s, s), Random.Range(-s, s));
                target.transform.position += next - offset;
                offset = next;
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            var from = target.localScale;
            return TweenRunner.Add(target, duration, f => target.localScale = Vector3.Lerp(from, Vector3.one * endValue, f));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            var from = target.alpha;
            return TweenRunner.Add(target, duration, f => target.alpha = Mathf.Lerp(from, endValue, f));
        }
    }
}
