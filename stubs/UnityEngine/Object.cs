// Stand-in for Unity's UnityEngine (Object, Component): a plain replacement so the game's scripts run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int id = Interlocked.Increment(ref lastId);
        string objectName;
        // 0 alive, 1 being destroyed (OnDisable/OnDestroy running), 2 destroyed: then it compares equal to null.
        internal byte life;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public int GetInstanceID() => id;

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => id;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.life == 2;

        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !Dead(o);

        // Deferred to the end of the frame (or later by t seconds of game time).
        public static void Destroy(Object obj, float t = 0f)
        {
            if (!Dead(obj))
            {
                EngineLoop.doomed.Add(new KeyValuePair<Object, double>(obj, EngineLoop.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!Dead(obj))
            {
                Kill(obj);
            }
        }

        /// <summary>
        /// This stub's body is empty, so the object gets no special handling, whereas Unity keeps
        /// the target alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, true);

        // Copies the hierarchy with its components (fields copied, references into the copy remapped),
        // then runs Awake/OnEnable on the copy.
        static T Clone<T>(T original, Transform parent, bool underParent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            copy.name = source.name + "(Clone)";
            if (underParent)
            {
                copy.transform.Link(parent);
            }
            else
            {
                copy.transform.localPosition = source.transform.position;
                copy.transform.localRotation = source.transform.rotation;
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            copy.Sync();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, self = source.self };
            Transform from = source.transform, to = go.transform;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            map[source] = go;
            map[from] = to;
            foreach (var c in source.comps.Where(c => !(c is Transform)))
            {
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (var child in from.kids)
            {
                CopyTree(child.gameObject, map).transform.Link(to);
            }
            return go;
        }

        // Like Unity's serializer: delegates and [NonSerialized] fields are left as constructed.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour))
                {
                    continue;
                }
                // Private fields without [SerializeField] are copied here too, unlike in Unity's
                // serializer. Plain class instances are shared with the original rather than
                // deep-copied, because Remap returns them unchanged.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var copy) ? copy : o;
            }
            Type type = value?.GetType();
            if (value is IList list && (type.IsArray ? type.GetArrayRank() == 1 : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                list = type.IsArray ? (IList)((Array)value).Clone() : (IList)Activator.CreateInstance(type, value);
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = Remap(list[i], map);
                }
                return list;
            }
            return value;
        }

        // Destroys now: OnDisable then OnDestroy on every script involved, then all of it compares equal to null.
        internal static void Kill(Object obj)
        {
            // Destroying a Transform does nothing in this stub and logs no message, whereas Unity
            // logs an error that a transform cannot be destroyed.
            if (obj.life != 0 || obj is Transform)
            {
                return;
            }
            var all = new List<Object>();
            Collect(obj, all);
            all.ForEach(o => o.life = 1);
            var scripts = all.OfType<MonoBehaviour>().ToList();
            scripts.ForEach(m => m.Sync());
            foreach (var m in scripts.Where(m => m.awoken))
            {
                EngineLoop.Call(m, "OnDestroy");
            }
            all.ForEach(o => o.life = 2);
            if (obj is Component component)
            {
                component.gameObject.comps.Remove(component);
            }
            else if (obj is GameObject go)
            {
                go.transform.Link(null);
                GameObject.all.RemoveAll(g => g.life == 2);
            }
        }

        static void Collect(Object obj, List<Object> all)
        {
            all.Add(obj);
            if (obj is GameObject go)
            {
                all.AddRange(go.comps);
                foreach (var child in go.transform.kids)
                {
                    Collect(child.gameObject, all);
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        // A component's name is its object's name.
        public override string name
        {
            get { return go?.name; }
            set { go.name = value; }
        }

        public T GetComponent<T>() => go.GetComponent<T>();

        public T[] GetComponentsInChildren<T>() => go.ComponentsInChildren<T>().ToArray();

        public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    }
}
