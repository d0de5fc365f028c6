// Stand-in for Unity's UnityEngine (Behaviour, MonoBehaviour, coroutines, script attributes): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    if (go != null)
                    {
                        (this as MonoBehaviour)?.Sync();
                    }
                }
            }
        }
    }

    // Unity's messages (Awake, Start, Update, OnEnable, ...) are found on the subclass by name
    // (EngineLoop.Call), so none is declared here.
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        internal bool Live => life == 0 && onEnabled;

        // Brings Awake/OnEnable/OnDisable in line with the object's state; coroutines stop when it is inactive.
        internal void Sync()
        {
            bool active = life == 0 && gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                EngineLoop.Call(this, "Awake");
                active = life == 0 && gameObject.activeInHierarchy;
            }
            if (active && enabled != onEnabled || !active && onEnabled)
            {
                onEnabled = !onEnabled;
                EngineLoop.Call(this, onEnabled ? "OnEnable" : "OnDisable");
            }
            if (!active)
            {
                EngineLoop.routines.ForEach(c => c.done |= ReferenceEquals(c.owner, this));
            }
        }

        // The first step runs here, at once.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (life != 0 || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.routines.Add(c);
            c.Step();
            return c;
        }

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0f);

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            EngineLoop.timers.Add(new EngineLoop.Timer { owner = this, method = methodName, at = EngineLoop.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName) => EngineLoop.timers.ForEach(t => t.dead |= ReferenceEquals(t.owner, this) && t.method == methodName);
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal object wait;
        // The frame of the last yield; WaitForEndOfFrame: the frame whose end it waits for.
        internal int frame;
        internal bool done;
        double until;
        Coroutine waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Whether the yielded value lets it go on in this frame's coroutine pass.
        internal bool Ready()
        {
            if (done || frame >= EngineLoop.frameCount)
            {
                return false;
            }
            switch (wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return EngineLoop.time >= until;
                case WWW www: return www.isDone;
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return true;
            }
        }

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    Finish();
                    return;
                }
                wait = routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
                return;
            }
            if (wait is IEnumerator nested)
            {
                wait = owner.StartCoroutine(nested);
            }
            if (wait is Coroutine c && !c.done)
            {
                c.waiter = this;
            }
            if (wait is WaitForSeconds s)
            {
                until = EngineLoop.time + s.seconds;
            }
            frame = EngineLoop.frameCount + (EngineLoop.inEndOfFrame && wait is WaitForEndOfFrame ? 1 : 0);
        }

        // A coroutine waiting on this one goes on at once, as in Unity.
        void Finish()
        {
            done = true;
            if (waiter != null && !waiter.done)
            {
                waiter.Step();
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type requiredComponent)
        {
            type = requiredComponent;
        }
    }

    public sealed class ExecuteAlways : Attribute
    {
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The min and max arguments are dropped here, while Unity's RangeAttribute keeps them in
        /// its public min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }
}
