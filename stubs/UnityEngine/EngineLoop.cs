// Stand-in for Unity's UnityEngine (player loop, Time, Input): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // Stand-in only: what Unity's player loop does, run by the host and by tests one frame at a time.
    public static class EngineLoop
    {
        public static float frameTime = 1f / 60f;
        // Stand-in records: Application.Quit was asked; clips given to PlayOneShot/PlayClipAtPoint.
        public static bool quitRequested;
        public static readonly List<string> playedClips = new List<string>();
        // Stand-in record: the texts the last OnGUI drew.
        public static readonly List<string> guiTexts = new List<string>();

        internal static int frameCount;
        internal static double time;
        internal static bool inEndOfFrame;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static string guiClick;
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Timer> timers = new List<Timer>();
        internal static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly List<Action> posted = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static HashSet<KeyCode> keysNext = new HashSet<KeyCode>();
        static string click;

        internal sealed class Timer
        {
            internal MonoBehaviour owner;
            internal string method;
            internal double at;
            internal float rate;
            internal bool dead;
        }

        public static void Frame()
        {
            frameCount++;
            keysDown = keysNext;
            keysNext = new HashSet<KeyCode>();
            Action[] actions;
            lock (posted)
            {
                actions = posted.ToArray();
                posted.Clear();
            }
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            for (int i = 0; i < behaviours.Count; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (!b.started && b.Live)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            Phase("Update");
            foreach (var c in routines.ToArray().Where(c => c.Ready()))
            {
                c.Step();
            }
            foreach (var t in timers.ToArray().Where(t => !t.dead && t.at <= time))
            {
                t.dead = t.rate <= 0 || t.owner.life != 0;
                t.at += t.rate;
                if (t.owner.life == 0)
                {
                    Call(t.owner, t.method);
                }
            }
            timers.RemoveAll(t => t.dead);
            Phase("LateUpdate");
            guiClick = click;
            click = null;
            guiTexts.Clear();
            Phase("OnGUI");
            guiClick = null;
            inEndOfFrame = true;
            foreach (var c in routines.ToArray().Where(c => !c.done && c.wait is WaitForEndOfFrame && c.frame <= frameCount))
            {
                c.Step();
            }
            inEndOfFrame = false;
            var due = doomed.FindAll(d => d.Value <= time);
            doomed.RemoveAll(d => d.Value <= time);
            due.ForEach(d => Object.DestroyImmediate(d.Key));
            behaviours.RemoveAll(b => b.life == 2);
            routines.RemoveAll(c => c.done);
            time += frameTime;
            keysDown.Clear();
        }

        static void Phase(string method)
        {
            for (int i = 0, n = behaviours.Count; i < n; i++)
            {
                MonoBehaviour b = behaviours[i];
                if (b.started && b.Live)
                {
                    Call(b, method);
                }
            }
        }

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / frameTime - 0.001); i > 0; i--)
            {
                Frame();
            }
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds = 10f)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds >= timeoutSeconds)
                {
                    return false;
                }
                Frame();
                Thread.Sleep(1);
            }
            return true;
        }

        public static void Post(Action a)
        {
            lock (posted)
            {
                posted.Add(a);
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray().Where(b => b.life == 0 && b.gameObject.activeInHierarchy))
            {
                Call(b, "OnApplicationPause", paused);
            }
        }

        public static void PressKey(KeyCode key) => keysNext.Add(key);

        public static void ClickButton(string text) => click = text;

        public static void Reset()
        {
            foreach (var g in GameObject.all.ToArray().Where(g => g.transform.p == null && !g.asset))
            {
                Object.DestroyImmediate(g);
            }
            behaviours.RemoveAll(b => b.life == 2);
            routines.Clear();
            timers.Clear();
            doomed.Clear();
            lock (posted)
            {
                posted.Clear();
            }
            keysNext.Clear();
            keysDown.Clear();
            click = guiClick = null;
            quitRequested = false;
            playedClips.Clear();
            SceneManagement.SceneManager.Reset();
        }

        // Calls a script's method by name (private too; the most derived one, with 0 or 1 parameter).
        // Exceptions are logged as Unity does; a returned IEnumerator (e.g. IEnumerator Start) runs as a coroutine.
        internal static bool Call(MonoBehaviour target, string method, object arg = null)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, method), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1);
                }
                methods[(type, method)] = m;
            }
            if (m == null)
            {
                return false;
            }
            try
            {
                if (m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }) is IEnumerator routine)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }

    public static class Time
    {
        static readonly Stopwatch watch = Stopwatch.StartNew();

        /// <summary>
        /// A fixed frameTime here; Unity measures each frame and scales it by timeScale.
        /// </summary>
        public static float deltaTime => EngineLoop.frameTime;

        public static float unscaledDeltaTime => EngineLoop.frameTime;

        /// <summary>
        /// Advances by frameTime on every Frame call rather than with real or scaled time.
        /// </summary>
        public static float time => (float)EngineLoop.time;

        public static float realtimeSinceStartup => (float)watch.Elapsed.TotalSeconds;
    }

    public static class Input
    {
        /// <summary>
        /// Always 0, since this stub has no touch input.
        /// </summary>
        public static int touchCount => 0;

        /// <summary>
        /// Counts keys given to PressKey only; Unity's anyKeyDown also counts mouse buttons.
        /// </summary>
        public static bool anyKeyDown => EngineLoop.keysDown.Count > 0;

        public static Touch GetTouch(int index) => default(Touch);

        public static bool GetKeyDown(KeyCode key) => EngineLoop.keysDown.Contains(key);
    }

    public struct Touch
    {
        public TouchPhase phase { get; }

        public Vector2 deltaPosition { get; }
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32
    }
}
