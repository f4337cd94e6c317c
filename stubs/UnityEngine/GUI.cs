// Stand-in for Unity's engine (UnityEngine): immediate-mode GUI and Gizmos, which draw nothing headless.
using System;

namespace UnityEngine
{
    public static class GUI
    {
        public static bool enabled { get; set; } = true;

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    public sealed class GUILayoutOption
    {
        GUILayoutOption()
        {
        }
    }

    public static class GUILayout
    {
        // No one can click a button that is not drawn.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return false;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }
    }

    // Serialized like Unity's, so Instantiate copies styles held in script fields.
    [Serializable]
    public sealed class GUIStyleState
    {
        [SerializeField] Color m_TextColor;

        public Color textColor
        {
            get { return m_TextColor; }
            set { m_TextColor = value; }
        }
    }

    [Serializable]
    public sealed class GUIStyle
    {
        [SerializeField] GUIStyleState m_Normal = new GUIStyleState();
        [SerializeField] Vector2 m_ContentOffset;

        public GUIStyle()
        {
        }

        /// <summary>
        /// Copies only the normal text colour and the content offset, while Unity's copy
        /// constructor copies every property of the style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            m_Normal.textColor = other.m_Normal.textColor;
            m_ContentOffset = other.m_ContentOffset;
        }

        public GUIStyleState normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public Vector2 contentOffset
        {
            get { return m_ContentOffset; }
            set { m_ContentOffset = value; }
        }
    }

    public static class Gizmos
    {
        public static void DrawIcon(Vector3 center, string name)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
