// Stand-in for UnityEngine.Input (the engine is not available here): the host program and the tests
// set buttons, keys, axes and the mouse; the game reads them as it would read a player's input.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadEnter = 271,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>(), pressedOnce = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;
        public static Vector2 mouseScrollDelta;
        public static string inputString = "";

        static string Norm(string n)
        {
            n = n.ToLowerInvariant().Replace(" ", "");
            if (n.Length == 6 && n.StartsWith("alpha")) return n.Substring(5);
            if (n == "return") return "enter";
            // the input manager's buttons "lmb"/"rmb" are the mouse buttons 0/1
            return n == "mouse0" ? "lmb" : n == "mouse1" ? "rmb" : n;
        }
        static string Norm(KeyCode k) { return Norm(k.ToString()); }

        // ---- set by the host program and the tests ----
        /// <summary>A button or key goes down now and comes up after the next frame.</summary>
        public static void Press(string name) { string n = Norm(name); down.Add(n); held.Add(n); pressedOnce.Add(n); }
        public static void Hold(string name, bool on)
        {
            string n = Norm(name);
            if (on) { if (held.Add(n)) down.Add(n); }
            else if (held.Remove(n)) up.Add(n);
        }
        public static void SetAxis(string name, float value) { axes[Norm(name)] = value; }
        internal static void EndFrame()
        {
            down.Clear(); up.Clear();
            foreach (var n in pressedOnce) { held.Remove(n); up.Add(n); }
            pressedOnce.Clear();
            mouseScrollDelta = Vector2.zero;
            inputString = "";
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); pressedOnce.Clear(); axes.Clear(); mousePosition = Vector3.zero; }

        // ---- read by the game ----
        public static bool GetButton(string name) { return held.Contains(Norm(name)); }
        public static bool GetButtonDown(string name) { return down.Contains(Norm(name)); }
        public static bool GetButtonUp(string name) { return up.Contains(Norm(name)); }
        public static bool GetKey(string name) { return GetButton(name); }
        public static bool GetKeyDown(string name) { return GetButtonDown(name); }
        public static bool GetKeyUp(string name) { return GetButtonUp(name); }
        public static bool GetKey(KeyCode k) { return held.Contains(Norm(k)); }
        public static bool GetKeyDown(KeyCode k) { return down.Contains(Norm(k)); }
        public static bool GetKeyUp(KeyCode k) { return up.Contains(Norm(k)); }
        public static bool GetMouseButton(int b) { return held.Contains(Norm("mouse" + b)); }
        public static bool GetMouseButtonDown(int b) { return down.Contains(Norm("mouse" + b)); }
        public static bool GetMouseButtonUp(int b) { return up.Contains(Norm("mouse" + b)); }
        /// <summary>
        /// The set value is returned as it is, with no smoothing, and an unknown name gives 0;
        /// Unity smooths keyboard axes and throws for an axis not set up in its Input Manager.
        /// </summary>
        public static float GetAxis(string name)
        {
            string n = Norm(name);
            if (n == "mousescrollwheel" && mouseScrollDelta.y != 0) return mouseScrollDelta.y;
            return axes.TryGetValue(n, out float v) ? v : 0f;
        }
        /// <summary>
        /// Only the sign of the set value is kept, so the result is -1, 0 or 1; Unity's GetAxisRaw
        /// passes fractional values of analog axes through unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string name) { float v = GetAxis(name); return v > 0 ? 1 : v < 0 ? -1 : 0; }
        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }
    }
}
