// Stand-in for Unity's engine (UnityEngine): Camera with real perspective/orthographic projection; rendering is a no-op.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        float m_FieldOfView = 60f;
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        float m_NearClipPlane = 0.3f;
        float m_FarClipPlane = 1000f;
        float m_Depth;
        int m_CullingMask = -1;
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        RenderTexture m_TargetTexture;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        // Normalized viewport rect, clamped to 0..1 as Unity does.
        public Rect rect
        {
            get { return m_Rect; }
            set
            {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin);
                float x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                m_Rect = new Rect(x0, y0, Math.Max(0f, x1 - x0), Math.Max(0f, y1 - y0));
            }
        }

        // Pixel rect on the target texture or on the screen.
        public Rect pixelRect
        {
            get
            {
                float w = m_TargetTexture != null ? m_TargetTexture.width : Screen.width;
                float h = m_TargetTexture != null ? m_TargetTexture.height : Screen.height;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
        }

        /// <summary>
        /// Float here, while Unity's pixelWidth and pixelHeight are ints.
        /// </summary>
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        /// <summary>
        /// Read-only and always derived from pixelRect, while Unity's aspect can also be set and
        /// reset.
        /// </summary>
        public float aspect { get { float h = pixelHeight; return h > 0f ? pixelWidth / h : 1f; } }

        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = o as Camera;
                    if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Empty: nothing is drawn and targetTexture is left untouched, unlike Unity, which renders
        /// the camera.
        /// </summary>
        public void Render() { }

        // Half sizes of the view volume at distance 1 (perspective) or absolute (orthographic).
        void Extents(out float hx, out float hy)
        {
            hy = m_Orthographic ? m_OrthographicSize : (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            hx = hy * aspect;
        }

        // Viewport x, y in 0..1 (bottom left origin), z = depth in world units in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hx, hy;
            Extents(out hx, out hy);
            float px = l.x, py = l.y;
            if (!m_Orthographic)
            {
                // Points behind the camera mirror through it, as Unity's projection does.
                float z = Math.Abs(l.z) < 1E-7f ? 1E-7f : l.z;
                px /= z; py /= z;
            }
            return new Vector3(0.5f + 0.5f * px / hx, 0.5f + 0.5f * py / hy, l.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float hx, hy;
            Extents(out hx, out hy);
            float sx = (position.x * 2f - 1f) * hx, sy = (position.y * 2f - 1f) * hy;
            Quaternion rot = transform.rotation;
            if (m_Orthographic)
                return new Ray(transform.position + rot * new Vector3(sx, sy, m_NearClipPlane), rot * Vector3.forward);
            Vector3 dir = rot * new Vector3(sx, sy, 1f);
            return new Ray(transform.position + dir * m_NearClipPlane, dir);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Rect r = pixelRect;
            float w = r.width > 0f ? r.width : 1f, h = r.height > 0f ? r.height : 1f;
            return ViewportPointToRay(new Vector3((position.x - r.x) / w, (position.y - r.y) / h, position.z));
        }
    }
}
