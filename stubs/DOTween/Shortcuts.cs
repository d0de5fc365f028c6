// Stand-in for DOTween's Transform shortcuts and tween settings (DG.Tweening extension methods).
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random random = new System.Random();

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return By(target, duration, () => target.localPosition, v => target.localPosition = v, a => endValue - a);
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return By(target, duration, () => target.position, v => target.position = v, a => endValue - a);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return By(target, duration, () => target.localScale, v => target.localScale = v, a => endValue - a);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return By(target, duration, () => target.localScale, v => target.localScale = v, a => new Vector3(0f, endValue - a.y, 0f));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return By(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v, a => Turn(a, endValue, mode));
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return By(target, duration, () => target.eulerAngles, v => target.eulerAngles = v, a => Turn(a, endValue, mode));
        }

        // Through the waypoints from the current local position, at constant speed along the chords.
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear)
        {
            // This stub spaces the path by chord lengths, so a CatmullRom path moves at uneven
            // speed along the curve. DOTween measures the curve itself.
            return DOTween.Make(target, duration, () =>
            {
                List<Vector3> p = new List<Vector3> { target.localPosition };
                p.AddRange(path);
                float[] length = new float[p.Count];
                for (int i = 1; i < p.Count; i++)
                {
                    Vector3 d = p[i] - p[i - 1];
                    length[i] = length[i - 1] + (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
                }
                return t =>
                {
                    float at = t * length[p.Count - 1];
                    int i = 1;
                    while (i < p.Count - 1 && length[i] < at)
                    {
                        i++;
                    }
                    float seg = length[i] - length[i - 1];
                    float u = seg > 0f ? (at - length[i - 1]) / seg : 1f;
                    target.localPosition = pathType == PathType.Linear ? p[i - 1] + (p[i] - p[i - 1]) * u
                        : CatmullRom(p[Math.Max(i - 2, 0)], p[i - 1], p[i], p[Math.Min(i + 1, p.Count - 1)], u);
                };
            });
        }

        /// <summary>
        /// Unlike DOTween's DOShakeRotation, this stub takes no randomness or fadeOut arguments and
        /// always fades the shake out.
        /// </summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10)
        {
            return Shake(target, duration, strength, vibrato, true, () => target.localEulerAngles, v => target.localEulerAngles = v);
        }

        // randomness and snapping are accepted but not used.
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            return Shake(target, duration, strength, vibrato, fadeOut, () => target.localPosition, v => target.localPosition = v);
        }

        // Kills the target's tweens; with complete they first jump to their end values and fire OnComplete.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.Kill(target, complete);
        }

        // Tweens a Vector3 from its start value a to a + delta(a).
        private static Tweener By(Transform target, float duration, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Func<Vector3, Vector3> delta)
        {
            return DOTween.Make(target, duration, () =>
            {
                Vector3 a = getter();
                Vector3 d = delta(a);
                return t => setter(a + d * t);
            });
        }

        // Fast takes the shortest way to each end angle; LocalAxisAdd adds the angles to the start rotation.
        private static Vector3 Turn(Vector3 a, Vector3 end, RotateMode mode)
        {
            // DOTween's LocalAxisAdd turns about the transform's own axes. Adding to Euler angles,
            // as here, can give a different rotation when more than one angle changes.
            if (mode == RotateMode.LocalAxisAdd)
            {
                return end;
            }
            return new Vector3(Shortest(end.x - a.x), Shortest(end.y - a.y), Shortest(end.z - a.z));
        }

        private static float Shortest(float angle)
        {
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float u)
        {
            Vector3 b = p2 - p0;
            Vector3 c = p0 * 2f - p1 * 5f + p2 * 4f - p3;
            Vector3 d = p1 * 3f - p0 - p2 * 3f + p3;
            return (p1 * 2f + b * u + c * (u * u) + d * (u * u * u)) * 0.5f;
        }

        // vibrato * duration random offsets of up to strength (shrinking when fadeOut), ending back at the start value.
        private static Tweener Shake(Transform target, float duration, Vector3 strength, int vibrato, bool fadeOut, DOGetter<Vector3> getter, DOSetter<Vector3> setter)
        {
            Tweener tween = DOTween.Make(target, duration, () =>
            {
                Vector3 a = getter();
                int n = Math.Max(2, (int)(vibrato * duration));
                Vector3[] offsets = new Vector3[n + 1];
                for (int i = 1; i < n; i++)
                {
                    float f = fadeOut ? 1f - (float)i / n : 1f;
                    offsets[i] = new Vector3(strength.x * Random(f), strength.y * Random(f), strength.z * Random(f));
                }
                return t =>
                {
                    float x = Math.Max(0f, Math.Min(1f, t)) * n;
                    int i = Math.Min((int)x, n - 1);
                    setter(a + offsets[i] + (offsets[i + 1] - offsets[i]) * (x - i));
                };
            });
            tween.ease = Ease.Linear;
            return tween;
        }

        private static float Random(float scale)
        {
            return (float)(random.NextDouble() * 2 - 1) * scale;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            // DOTween ignores SetDelay once the tween has started. Here a later call pauses a
            // running tween for that time.
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            t.curve = null;
            return t;
        }

        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
        {
            t.curve = animCurve;
            return t;
        }

        // loops -1 = forever; Yoyo plays every other loop backwards.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            // DOTween ignores SetLoops once the tween has started. Here the new count and type
            // apply from the next frame.
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }
}
