// Stand-in for Unity's UnityEngine (Transform): a plain replacement so the game's scripts run outside Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    // Local position/rotation/scale; world values are composed through the parents.
    public class Transform : Component
    {
        internal Transform p;
        internal readonly List<Transform> kids = new List<Transform>();
        Quaternion rot = Quaternion.identity;

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Quaternion localRotation
        {
            get { return rot; }
            set { rot = value.Unit(); }
        }

        public Vector3 localEulerAngles
        {
            get { return rot.eulerAngles; }
            set { rot = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return p == null ? localPosition : p.TransformPoint(localPosition); }
            set { localPosition = p == null ? value : p.InverseTransformPoint(value); }
        }

        // A zero quaternion counts as no rotation.
        public Quaternion rotation
        {
            get { return p == null ? rot : p.rotation * rot; }
            set { rot = p == null ? value.Unit() : Quaternion.Inverse(p.rotation) * value.Unit(); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// This is private in this stub, while Unity's Transform.lossyScale is a public read-only
        /// property.
        /// </summary>
        Vector3 lossyScale => p == null ? localScale : Vector3.Scale(p.lossyScale, localScale);

        // Unity's parent setter keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return p; }
            set { SetParent(value); }
        }

        public int childCount => kids.Count;

        public Transform GetChild(int index) => kids[index];

        public int GetSiblingIndex() => p == null ? 0 : p.kids.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (p != null)
            {
                p.kids.Remove(this);
                p.kids.Insert(Mathf.Clamp(index, 0, p.kids.Count), this);
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            position = localPosition + rot * Vector3.Scale(localScale, position);
            return p == null ? position : p.TransformPoint(position);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            position = Quaternion.Inverse(rot) * ((p == null ? position : p.InverseTransformPoint(position)) - localPosition);
            return Divide(position, localScale);
        }

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);

        // A direct child by name, or a path "a/b" of them.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.kids.Find(k => k.name == part);
                if (t == null)
                {
                    return null;
                }
            }
            return t;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            Link(parent);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
            }
            go.Sync();
        }

        internal void Link(Transform parent)
        {
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
        }
    }
}
