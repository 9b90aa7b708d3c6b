// Working replacement for the DOTween tween library (namespace DG.Tweening), written from what the
// game calls: tweens on materials, transforms, audio and UI that really interpolate (linearly) on
// the frame loop, driven by a hidden persistent MonoBehaviour, and call OnComplete when they end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal object target;
        internal float duration, elapsed;
        internal bool independent;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        public static bool defaultTimeScaleIndependent;

        internal static Tweener To(object target, float duration, Action<float> apply)
        {
            var tween = new Tweener { target = target, duration = duration, apply = apply, independent = defaultTimeScaleIndependent };
            TweenDriver.Tweens.Add(tween);
            return tween;
        }

        /// <summary>Stops the target's tweens where they are; with rewind, sends them back to their start.</summary>
        internal static int Stop(object target, bool rewind)
        {
            var stopped = TweenDriver.Tweens.Where(t => t.target == target).ToList();
            foreach (var tween in stopped)
            {
                if (rewind) tween.apply(0);
                TweenDriver.Tweens.Remove(tween);
            }
            return stopped.Count;
        }
    }

    internal class TweenDriver : MonoBehaviour
    {
        private static TweenDriver instance;
        private readonly List<Tween> tweens = new List<Tween>();

        internal static List<Tween> Tweens
        {
            get
            {
                if (instance == null)
                {
                    var driver = new GameObject("[DOTween]");
                    DontDestroyOnLoad(driver);
                    instance = driver.AddComponent<TweenDriver>();
                }
                return instance.tweens;
            }
        }

        private void Update()
        {
            foreach (var tween in tweens.ToList())
            {
                if (!tweens.Contains(tween)) continue;
                // A tween whose target was destroyed is killed, without its callback.
                if (tween.target is UnityEngine.Object target && target == null)
                {
                    tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += tween.independent ? Time.unscaledDeltaTime : Time.deltaTime;
                tween.apply(tween.duration > 0 ? Mathf.Min(1, tween.elapsed / tween.duration) : 1);
                if (tween.elapsed < tween.duration) continue;
                tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            var from = target.GetFloat(property);
            return DOTween.To(target, duration, t => target.SetFloat(property, Mathf.LerpUnclamped(from, endValue, t)));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            var from = target.position.y;
            return DOTween.To(target, duration, t =>
            {
                var position = target.position;
                position.y = Mathf.LerpUnclamped(from, endValue, t);
                target.position = position;
            });
        }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            var from = target.volume;
            return DOTween.To(target, duration, t => target.volume = Mathf.LerpUnclamped(from, endValue, t));
        }

        /// <summary>
        /// The snapping argument is ignored here; in DOTween, true rounds the values to whole
        /// numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var from = target.anchoredPosition;
            return DOTween.To(target, duration, t => target.anchoredPosition = new Vector2(
                Mathf.LerpUnclamped(from.x, endValue.x, t), Mathf.LerpUnclamped(from.y, endValue.y, t)));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return target.DOAnchorPos(new Vector2(endValue, target.anchoredPosition.y), duration, snapping);
        }

        /// <summary>
        /// The complete argument is ignored: tweens stop where they are and OnComplete never runs,
        /// while DOTween with complete set to true first jumps them to their end.
        /// </summary>
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Stop(target, false); }

        /// <summary>
        /// DOTween's rewind sends tweens to their start and keeps them, paused; this stub also
        /// removes them, and it ignores includeDelay.
        /// </summary>
        public static int DORewind(this Material target, bool includeDelay = true) { return DOTween.Stop(target, true); }
    }
}
