// Stand-in for Unity's UnityEngine (vectors, Quaternion, Color, Rect, Bounds, AnimationCurve, Mathf, Random): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static Vector2 operator *(float d, Vector2 a) => a * d;

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        public float magnitude => (float)Math.Sqrt(Dot(this, this));

        public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);

        public static void OrthoNormalize(ref Vector3 normal, ref Vector3 tangent)
        {
            normal = normal.normalized;
            tangent = (tangent - normal * Dot(normal, tangent)).normalized;
        }

        /// <summary>
        /// Dot, Cross and Scale are internal in this stub, while Unity's Vector3 exposes all three
        /// as public static methods, so game scripts cannot call them here.
        /// </summary>
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        internal static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 operator *(float d, Vector3 a) => a * d;
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Degrees; as Unity, z is applied first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => AngleAxis(0, 1, 0, y) * AngleAxis(1, 0, 0, x) * AngleAxis(0, 0, 1, z);

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        static Quaternion AngleAxis(float ax, float ay, float az, float degrees)
        {
            double half = degrees * Mathf.Deg2Rad / 2;
            float s = (float)Math.Sin(half);
            return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(half));
        }

        // Degrees in [0, 360), the inverse of Euler.
        public Vector3 eulerAngles
        {
            get
            {
                float m12 = 2 * (y * z - w * x);
                if (Math.Abs(m12) > 0.99999f)
                {
                    return new Vector3(Degrees(-Math.Sign(m12) * Math.PI / 2), Degrees(Math.Atan2(-2 * (x * z - w * y), 1 - 2 * (y * y + z * z))), 0);
                }
                return new Vector3(Degrees(Math.Asin(-m12)), Degrees(Math.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Degrees(Math.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
            }
        }

        static float Degrees(double radians)
        {
            float d = (float)(radians * 180 / Math.PI);
            return d < 0 ? d + 360 : d + 0f;
        }

        // For a unit quaternion.
        internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        internal Quaternion Unit()
        {
            float n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return n < 1e-6f ? identity : new Quaternion(x / n, y / n, z / n, w / n);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = 2 * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);

        public static Color yellow => new Color(1, 0.92156863f, 0.015686275f, 1);

        public static Color red => new Color(1, 0, 0, 1);

        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
    }

    public static class ColorUtility
    {
        // "#RGB", "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default(Color);
            // Only the hex forms are read here. Unity also accepts "#RGBA" and color names such as
            // "red", and both give false in this stub.
            string hex = htmlString != null && htmlString.StartsWith("#") ? htmlString.Substring(1) : "";
            if (hex.Length == 3)
            {
                hex = string.Concat(hex.Select(c => new string(c, 2)));
            }
            if (hex.Length == 6)
            {
                hex += "FF";
            }
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            color = new Color((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            return true;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 position
        {
            get { return new Vector2(x, y); }
            set { x = value.x; y = value.y; }
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min => center - size * 0.5f;

        public Vector3 max => center + size * 0.5f;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> keys = new List<Keyframe>();

        public AnimationCurve(params Keyframe[] keys)
        {
            foreach (var k in keys)
            {
                AddKey(k);
            }
        }

        // Keys stay sorted by time; a second key at the same time is refused (-1).
        public int AddKey(Keyframe key)
        {
            int i = keys.FindIndex(k => k.time >= key.time);
            if (i >= 0 && keys[i].time == key.time)
            {
                return -1;
            }
            i = i < 0 ? keys.Count : i;
            keys.Insert(i, key);
            return i;
        }

        // Cubic Hermite between the keys around time (their out/in tangents); clamped outside the keys.
        public float Evaluate(float time)
        {
            int n = keys.Count;
            if (n == 0)
            {
                return 0;
            }
            if (time <= keys[0].time || time >= keys[n - 1].time)
            {
                return time <= keys[0].time ? keys[0].value : keys[n - 1].value;
            }
            int i = keys.FindIndex(k => k.time > time);
            Keyframe a = keys[i - 1], b = keys[i];
            float d = b.time - a.time, s = (time - a.time) / d, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * d * a.outTangent + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * d * b.inTangent;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        public static implicit operator int(LayerMask mask) => mask.value;
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;

        /// <summary>
        /// Unity's Mathf has int and float overloads of Max and Min, but this stub has only an int
        /// Max and a float Min. Max on floats will not compile here, and Min on ints returns a
        /// float.
        /// </summary>
        public static int Max(int a, int b) => Math.Max(a, b);

        public static float Min(float a, float b) => Math.Min(a, b);

        public static float Tan(float f) => (float)Math.Tan(f);

        public static float Atan(float f) => (float)Math.Atan(f);

        public static float Abs(float f) => Math.Abs(f);

        public static float Ceil(float f) => (float)Math.Ceiling(f);

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        /// <summary>
        /// Unity's Random can be seeded through InitState and has a float Range, but this stub
        /// wraps a System.Random it seeds itself and offers neither.
        /// </summary>
        static readonly System.Random random = new System.Random();

        // Integers in [min, max); min when max <= min.
        public static int Range(int min, int max) => max > min ? random.Next(min, max) : min;
    }
}
