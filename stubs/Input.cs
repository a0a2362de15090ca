// Stand-in for the Unity engine, written for this project: Input, set by the host through
// EngineHost (keys, mouse buttons, cursor, typed text, scroll) and read by the scripts. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow, Slash, Plus, Minus, Period, Comma,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2
    }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
        static Vector3 lastMouse;
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static string inputString { get; internal set; } = "";

        internal static void Press(KeyCode key, bool isDown)
        {
            if (isDown) { if (held.Add(key)) down.Add(key); }
            else if (held.Remove(key)) up.Add(key);
        }
        internal static void PressMouse(int button, bool isDown)
        {
            if (isDown && !buttons[button]) buttonsDown[button] = true;
            if (!isDown && buttons[button]) buttonsUp[button] = true;
            buttons[button] = isDown;
        }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
            inputString = "";
            mouseScrollDelta = Vector2.zero;
            lastMouse = mousePosition;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }
        public static bool anyKeyDown { get { return down.Count > 0 || buttonsDown[0] || buttonsDown[1] || buttonsDown[2]; } }
        // The mouse axes are the cursor's movement since the last frame.
        public static float GetAxis(string axis)
        {
            if (axis == "Mouse X") return (mousePosition.x - lastMouse.x) * 0.1f;
            if (axis == "Mouse Y") return (mousePosition.y - lastMouse.y) * 0.1f;
            if (axis == "Mouse ScrollWheel") return mouseScrollDelta.y * 0.1f;
            // Any other axis name, including "Horizontal" and "Vertical", reads 0 here. Unity
            // drives those two from the keys and throws for an axis name that is not set up.
            return 0f;
        }
    }
}
