// Stand-in for Unity's engine (UnityEngine): Input, fed by the start (keys, mouse, touches, axes) instead of a device.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105,
        J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114,
        S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        // Settable by the start (stand-in extra).
        public static Vector3 mousePosition { get; set; }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return keysDown.Contains(KeyCode.Mouse0 + button);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            return axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        // Stand-in extra: the key reads as pressed (GetKeyDown) during the next Engine.Frame only.
        public static void PressKey(KeyCode key)
        {
            keysDown.Add(key);
        }

        // Stand-in extra: mouse button 0, 1 or 2 reads as pressed (GetMouseButtonDown) during the next Engine.Frame only.
        public static void PressMouseButton(int button)
        {
            keysDown.Add(KeyCode.Mouse0 + button);
        }

        // Stand-in extra: the touches on the screen from now on (none by default).
        public static void SetTouches(params Touch[] current)
        {
            touches = current == null ? new Touch[0] : (Touch[])current.Clone();
        }

        // Stand-in extra: the value GetAxis(axisName) gives from now on (0 by default).
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        // Called by Engine.Frame at the end of each frame: presses last one frame.
        internal static void EndFrame()
        {
            keysDown.Clear();
        }
    }
}
