// Stand-in for Unity's UnityEngine (GameObject): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        // Every live object, scene and asset ones; asset roots (from AssetBundle) are never active in hierarchy.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> comps = new List<Component>();
        internal bool self = true, asset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            all.Add(this);
        }

        public Transform transform { get; }

        /// <summary>
        /// Any int is accepted here; Unity only allows layers 0 to 31 and logs an error otherwise.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here; Unity throws when the tag is not defined.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool activeSelf => self;

        public bool activeInHierarchy => life == 0 && self && (transform.p == null ? !asset : transform.p.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (self != value)
            {
                self = value;
                Sync();
            }
        }

        // Runs Awake/OnEnable/OnDisable wherever the active state of this subtree changed.
        internal void Sync()
        {
            foreach (var c in comps.ToArray())
            {
                (c as MonoBehaviour)?.Sync();
            }
            foreach (var child in transform.kids.ToArray())
            {
                child.go.Sync();
            }
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.go = this;
            comps.Add(component);
            if (component is MonoBehaviour m)
            {
                EngineLoop.behaviours.Add(m);
            }
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (!r.type.IsAbstract && !comps.Any(r.type.IsInstanceOfType))
                {
                    AddComponent(r.type);
                }
            }
            var c = Attach((Component)Activator.CreateInstance(type, true));
            (c as MonoBehaviour)?.Sync();
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

        public Component GetComponent(string type) => comps.FirstOrDefault(c => c.GetType().Name == type);

        public T[] GetComponents<T>() => comps.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => ComponentsInChildren<T>().FirstOrDefault();

        // Self, then active children (as Unity's includeInactive = false).
        internal IEnumerable<T> ComponentsInChildren<T>()
        {
            return comps.OfType<T>().Concat(transform.kids.Where(k => k.go.self).SelectMany(k => k.go.ComponentsInChildren<T>()));
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.p)
            {
                T c = t.go.GetComponent<T>();
                if (c != null)
                {
                    return c;
                }
            }
            return default(T);
        }

        // Scene objects only, active ones; "a/b" is a path from a root object.
        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (var g in all.Where(g => g.activeInHierarchy))
            {
                if (slash < 0 && g.name == path)
                {
                    return g;
                }
                if (slash > 0 && g.transform.p == null && g.name == path.Substring(0, slash))
                {
                    Transform t = g.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.go.activeInHierarchy)
                    {
                        return t.go;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);

        // Calls the method (private too, with 0 or 1 parameter) on every script of this object.
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var m in comps.OfType<MonoBehaviour>().ToArray())
            {
                received |= m.life == 0 && EngineLoop.Call(m, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
