// Stand-in for Unity's engine (UnityEngine): colliders, CharacterController, Rigidbody and the hit/collision records.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        // The Rigidbody on this object or the nearest parent (compound colliders).
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // World-space axis-aligned bounds of the collider's shape.
        public Bounds bounds { get { return GetShape().Bounds(); } }

        /// <summary>
        /// bounds, and so this point, come from the shape even when the collider is disabled or its
        /// object inactive. Unity gives an empty box in that case.
        /// </summary>
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            float t;
            Vector3 normal;
            if (!GetShape().Raycast(ray.origin, ray.direction, out t, out normal) || t > distance) return false;
            hitInfo = new RaycastHit(this, ray.GetPoint(t), normal, t);
            return true;
        }

        internal virtual Shape GetShape() { return Shape.Capsule(transform.position, transform.position, 0f); }

        // Live = in the scene, on an active object and enabled.
        internal bool IsLive { get { return this != null && m_Enabled && gameObject.activeInHierarchy; } }

        // Capsule along a local axis (0 x, 1 y, 2 z), scaled like Unity scales capsules.
        internal Shape CapsuleShape(Vector3 localCenter, float radius, float height, int direction)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(localCenter);
            Vector3 axisCol = m.GetColumn(direction);
            float axisScale = axisCol.magnitude;
            float other = 0f;
            for (int i = 0; i < 3; i++)
                if (i != direction) other = Math.Max(other, ((Vector3)m.GetColumn(i)).magnitude);
            float r = radius * other;
            float half = Math.Max(0f, height * axisScale * 0.5f - r);
            Vector3 u = axisScale > 1E-6f ? axisCol / axisScale : Vector3.up;
            return Shape.Capsule(c - u * half, c + u * half, r);
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Shape GetShape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 ax = m.GetColumn(0), ay = m.GetColumn(1), az = m.GetColumn(2);
            float sx = ax.magnitude, sy = ay.magnitude, sz = az.magnitude;
            return Shape.Box(m.MultiplyPoint3x4(m_Center),
                sx > 1E-6f ? ax / sx : Vector3.right, sy > 1E-6f ? ay / sy : Vector3.up, sz > 1E-6f ? az / sz : Vector3.forward,
                new Vector3(Math.Abs(m_Size.x * sx), Math.Abs(m_Size.y * sy), Math.Abs(m_Size.z * sz)) * 0.5f);
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Shape GetShape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            float s = Math.Max(((Vector3)m.GetColumn(0)).magnitude, Math.Max(((Vector3)m.GetColumn(1)).magnitude, ((Vector3)m.GetColumn(2)).magnitude));
            Vector3 c = m.MultiplyPoint3x4(m_Center);
            return Shape.Capsule(c, c, m_Radius * s);
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Shape GetShape() { return CapsuleShape(m_Center, m_Radius, m_Height, m_Direction); }
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    // An upright capsule moved by script; pushed out of non-trigger colliders, no dynamics.
    public class CharacterController : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        bool m_DetectCollisions = true;
        Vector3 m_Velocity;
        float m_FallSpeed;
        CollisionFlags m_Flags;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        public bool detectCollisions { get { return m_DetectCollisions; } set { m_DetectCollisions = value; } }
        public Vector3 velocity { get { return m_Velocity; } }
        public bool isGrounded { get { return (m_Flags & CollisionFlags.Below) != 0; } }
        public CollisionFlags collisionFlags { get { return m_Flags; } }

        internal override Shape GetShape() { return CapsuleShape(m_Center, m_Radius, m_Height, 1); }

        // Speed in units per second; y is ignored and gravity applies while not grounded.
        public bool SimpleMove(Vector3 speed)
        {
            float dt = Time.deltaTime;
            // Grounded: one step of gravity keeps the capsule pressed on the ground, as in Unity.
            m_FallSpeed = (isGrounded ? 0f : m_FallSpeed) + Physics.gravity.y * dt;
            Move(new Vector3(speed.x, m_FallSpeed, speed.z) * dt);
            return isGrounded;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            // The whole motion is applied at once and overlaps are then pushed out in at most four
            // passes, so a long move can pass through a thin collider. Unity sweeps the capsule
            // and applies stepOffset, slopeLimit and skinWidth, none of which exist here.
            transform.position = start + motion;
            m_Flags = CollisionFlags.None;
            List<Collider> hits = new List<Collider>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector3> points = new List<Vector3>();
            Collider[] all = Physics.LiveColliders();
            for (int iter = 0; iter < 4; iter++)
            {
                bool pushed = false;
                Shape me = GetShape();
                foreach (Collider other in all)
                {
                    if (other.isTrigger || other == this || !other.IsLive || IsSelfOrChild(other.transform)) continue;
                    CharacterController cc = other as CharacterController;
                    if (cc != null && !cc.detectCollisions) continue;
                    Vector3 push, point;
                    if (!Shape.Penetration(me, other.GetShape(), out push, out point)) continue;
                    transform.position += push;
                    me = GetShape();
                    pushed = true;
                    Vector3 n = push.normalized;
                    if (n.y > 0.7f) m_Flags |= CollisionFlags.Below;
                    else if (n.y < -0.7f) m_Flags |= CollisionFlags.Above;
                    else m_Flags |= CollisionFlags.Sides;
                    if (!hits.Contains(other)) { hits.Add(other); normals.Add(n); points.Add(point); }
                }
                if (!pushed) break;
            }
            float dt = Time.deltaTime;
            if (dt > 0f) m_Velocity = (transform.position - start) / dt;
            for (int i = 0; i < hits.Count; i++)
            {
                if (this == null || hits[i] == null) break;
                gameObject.SendMessage("OnControllerColliderHit",
                    new ControllerColliderHit(this, hits[i], points[i], normals[i], motion), SendMessageOptions.DontRequireReceiver);
            }
            return m_Flags;
        }

        bool IsSelfOrChild(Transform t)
        {
            for (; t != null; t = t.parent)
                if (t == transform) return true;
            return false;
        }
    }

    public sealed class Rigidbody : Component
    {
        Vector3 m_Velocity;
        Vector3 m_AngularVelocity;
        bool m_IsKinematic;
        bool m_UseGravity = true;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }

        /// <summary>
        /// Sets the position at once, while Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }

        // One integration step (no contact solver).
        internal void Integrate(float dt)
        {
            if (m_IsKinematic || dt <= 0f) return;
            if (m_UseGravity) m_Velocity += Physics.gravity * dt;
            transform.position += m_Velocity * dt;
            float w = m_AngularVelocity.magnitude;
            if (w > 1E-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity) * transform.rotation;
        }
    }

    public struct RaycastHit
    {
        Collider m_Collider;
        Vector3 m_Point;
        Vector3 m_Normal;
        float m_Distance;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider; m_Point = point; m_Normal = normal; m_Distance = distance;
        }

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
    }

    // What one object touched: describes the other collider.
    public class Collision
    {
        /// <summary>
        /// Only the other collider is kept: there are no contacts, relativeVelocity or impulse as
        /// in Unity's Collision.
        /// </summary>
        readonly Collider m_Other;

        internal Collision(Collider other) { m_Other = other; }

        public Collider collider { get { return m_Other; } }
        public GameObject gameObject { get { return m_Other != null ? m_Other.gameObject : null; } }
        public Transform transform { get { return m_Other != null ? m_Other.transform : null; } }
        public Rigidbody rigidbody { get { return m_Other != null ? m_Other.attachedRigidbody : null; } }
    }

    public class ControllerColliderHit
    {
        internal ControllerColliderHit(CharacterController controller, Collider collider, Vector3 point, Vector3 normal, Vector3 motion)
        {
            this.controller = controller;
            this.collider = collider;
            this.point = point;
            this.normal = normal;
            moveDirection = motion.normalized;
            // This is the length of the whole requested motion, not the distance travelled until
            // contact as in Unity.
            moveLength = motion.magnitude;
        }

        public CharacterController controller { get; private set; }
        public Collider collider { get; private set; }
        public Vector3 point { get; private set; }
        public Vector3 normal { get; private set; }
        public Vector3 moveDirection { get; private set; }
        public float moveLength { get; private set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }
}
