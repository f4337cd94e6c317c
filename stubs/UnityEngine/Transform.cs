// Stand-in for Unity's engine (UnityEngine): Transform (hierarchy and position/rotation/scale).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : Mul(m_parent.rotation, m_localRotation); }
            set { m_localRotation = m_parent == null ? value : Mul(Inverse(m_parent.rotation), value); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        // Product of the scales up the hierarchy (rotation skew ignored).
        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.m_parent, null))
                    t = t.m_parent;
                return t;
            }
        }

        // Keeps the world position, rotation and scale, as Unity 4 does; activation follows the new parent.
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                Transform p = value == null ? null : value;
                if (ReferenceEquals(p, m_parent))
                    return;
                for (Transform t = p; !ReferenceEquals(t, null); t = t.m_parent)
                {
                    if (ReferenceEquals(t, this))
                    {
                        Debug.LogError("Cannot make " + name + " a child of its own descendant " + p.name);
                        return;
                    }
                }
                bool was = m_gameObject.LiveActive;
                Vector3 worldPos = position, worldScale = lossyScale;
                Quaternion worldRot = rotation;
                if (!ReferenceEquals(m_parent, null))
                    m_parent.m_children.Remove(this);
                m_parent = p;
                if (!ReferenceEquals(p, null))
                    p.m_children.Add(this);
                position = worldPos;
                rotation = worldRot;
                m_localScale = p == null ? worldScale : Divide(worldScale, p.lossyScale);
                Engine.LiveChanged(m_gameObject, was);
            }
        }

        public int childCount { get { return m_children.Count; } }

        /// <summary>
        /// An index outside 0 to childCount - 1 throws the list's ArgumentOutOfRangeException in
        /// this stub, where Unity throws a UnityException ("Transform child out of bounds").
        /// </summary>
        public Transform GetChild(int index)
        {
            return m_children[index];
        }

        // Child by name, or a "a/b" path below this transform; inactive children included.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                    continue;
                Transform next = null;
                foreach (Transform c in t.m_children)
                {
                    if (c.m_gameObject.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null)
                    return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        // Over a snapshot of the children, so reparenting inside the loop is safe.
        public IEnumerator GetEnumerator()
        {
            // Unity's enumerator instead reads the live child list by index through GetChild, so
            // in Unity moving a child to another parent during the loop can skip children; here
            // every child present when the loop starts is visited.
            return m_children.ToArray().GetEnumerator();
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_localPosition + m_localRotation * Scale(m_localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null)
                p = m_parent.InverseTransformPoint(p);
            return Divide(Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }

        public Vector3 TransformDirection(Vector3 d)
        {
            return rotation * d;
        }

        public Vector3 InverseTransformDirection(Vector3 d)
        {
            return Inverse(rotation) * d;
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f)
                rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public void Rotate(Vector3 eulerAngles)
        {
            m_localRotation = Mul(m_localRotation, Quaternion.Euler(eulerAngles));
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.World)
                rotation = Mul(Quaternion.AngleAxis(angle, axis), rotation);
            else
                m_localRotation = Mul(m_localRotation, Quaternion.AngleAxis(angle, axis));
        }

        public void Translate(Vector3 translation)
        {
            position = position + TransformDirection(translation);
        }

        static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n <= 0f)
                return Quaternion.identity;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        static Vector3 Scale(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }
    }
}
