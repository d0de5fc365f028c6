// Stand-in for DOTween (DG.Tweening): tweens stepped once a frame by a hidden "[DOTween]" object, with standard eases, delay, loops and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    // The updater on the hidden "[DOTween]" object.
    public class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            // Steps with Unity's scaled Time.deltaTime. This stub has no DOTween.timeScale or
            // per-tween time scale to multiply in.
            DOTween.Step(Time.deltaTime);
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // DOTween's numbering: Lua passes eases as ints.
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash, INTERNAL_Zero, INTERNAL_Custom
    }

    public enum PathType { Linear, CatmullRom }

    /// <summary>
    /// RotateMode here lacks DOTween's FastBeyond360 and WorldAxisAdd.
    /// </summary>
    public enum RotateMode { Fast, LocalAxisAdd }

    /// <summary>
    /// LoopType here lacks DOTween's Incremental mode.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal TweenCallback onComplete;
        internal bool active = true;
        // Captures the start values when the tween starts (after its delay) and returns the setter for an eased 0..1.
        internal Func<Action<float>> startup;

        private Action<float> apply;

        internal void Step(float dt)
        {
            delay -= dt;
            if (delay > 0f)
            {
                return;
            }
            elapsed -= delay;
            delay = 0f;
            if (duration <= 0f || (loops >= 0 && elapsed >= duration * Math.Max(loops, 1)))
            {
                Complete();
            }
            else
            {
                Render(elapsed / duration % 1f, (int)(elapsed / duration));
            }
        }

        // Jumps to the end value, stops and fires OnComplete.
        internal void Complete()
        {
            Render(1f, Math.Max(loops, 1) - 1);
            active = false;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void Render(float position, int loop)
        {
            if (apply == null)
            {
                apply = startup();
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
            {
                position = 1f - position;
            }
            apply(curve != null ? curve.Evaluate(position) : Evaluate(ease, position));
        }

        // Standard (Penner) eases: Out and InOut are built from In; the Flash family runs linear.
        private static float Evaluate(Ease ease, float t)
        {
            if (ease == Ease.Unset)
            {
                ease = Ease.OutQuad;
            }
            if (ease < Ease.InSine || ease > Ease.InOutBounce)
            {
                // In DOTween the Flash eases oscillate, so tweens that use them move differently
                // here.
                return ease == Ease.INTERNAL_Zero ? 1f : t;
            }
            int family = ((int)ease - (int)Ease.InSine) / 3;
            switch (((int)ease - (int)Ease.InSine) % 3)
            {
                case 0:
                    return In(family, t, false);
                case 1:
                    return 1f - In(family, 1f - t, false);
                default:
                    return t < 0.5f ? In(family, 2f * t, true) * 0.5f : 1f - In(family, 2f - 2f * t, true) * 0.5f;
            }
        }

        private static float In(int family, float t, bool inOut)
        {
            switch (family)
            {
                case 0:
                    return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1:
                case 2:
                case 3:
                case 4:
                    return (float)Math.Pow(t, family + 1);
                case 5:
                    return t == 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case 6:
                    return 1f - (float)Math.Sqrt(1 - t * t);
                case 7:
                    double p = inOut ? 0.45 : 0.3;
                    return t == 0f || t == 1f ? t : (float)(-Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - p / 4) * 2 * Math.PI / p));
                case 8:
                    float s = inOut ? 1.70158f * 1.525f : 1.70158f;
                    return t * t * ((s + 1) * t - s);
                default:
                    return 1f - OutBounce(1f - t);
            }
        }

        private static float OutBounce(float t)
        {
            if (t < 1 / 2.75f)
            {
                return 7.5625f * t * t;
            }
            if (t < 2 / 2.75f)
            {
                t -= 1.5f / 2.75f;
                return 7.5625f * t * t + 0.75f;
            }
            if (t < 2.5f / 2.75f)
            {
                t -= 2.25f / 2.75f;
                return 7.5625f * t * t + 0.9375f;
            }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }

    public class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent updater;

        /// <summary>
        /// In this stub only float and Color values have To overloads; DOTween also has them for
        /// int, Vector2, Vector3 and other types.
        /// </summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Make(null, duration, () =>
            {
                float a = getter();
                return t => setter(a + (endValue - a) * t);
            });
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return Make(null, duration, () =>
            {
                Color a = getter();
                Color e = endValue;
                return t => setter(new Color(a.r + (e.r - a.r) * t, a.g + (e.g - a.g) * t, a.b + (e.b - a.b) * t, a.a + (e.a - a.a) * t));
            });
        }

        public static bool IsTweening(object targetOrId)
        {
            // Only the target is matched in this stub. DOTween also matches tweens by their id,
            // which cannot be set here.
            return tweens.Exists(t => t.active && t.target == targetOrId);
        }

        internal static int Kill(object target, bool complete)
        {
            int killed = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && t.target == target)
                {
                    killed++;
                    if (complete)
                    {
                        t.Complete();
                    }
                    t.active = false;
                }
            }
            return killed;
        }

        // Registers a tween; the updater object is (re)created on first use or after it was destroyed.
        internal static Tweener Make(object target, float duration, Func<Action<float>> startup)
        {
            if (updater == null)
            {
                tweens.Clear();
                updater = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(updater.gameObject);
            }
            Tweener tween = new Tweener { target = target, duration = duration, startup = startup };
            tweens.Add(tween);
            return tween;
        }

        // Tweens whose target was destroyed are dropped.
        internal static void Step(float dt)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active)
                {
                    UnityEngine.Object obj = t.target as UnityEngine.Object;
                    if (t.target != null && obj == null)
                    {
                        t.active = false;
                    }
                    else
                    {
                        t.Step(dt);
                    }
                }
            }
            // Finished tweens are always removed, since this stub has no SetAutoKill(false) or
            // Restart to replay a tween.
            tweens.RemoveAll(t => !t.active);
        }
    }
}
