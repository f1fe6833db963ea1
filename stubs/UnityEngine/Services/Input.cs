// Stand-in for UnityEngine.Input, UnityEngine.KeyCode and (not Unity API) InputState, the
// stand-in's way for a host or a test to press keys and move the mouse.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        /// <summary>
        /// Unity reports the real pointer's position; this stub reports only the position last
        /// given to InputState.SetMousePosition.
        /// </summary>
        public static Vector3 mousePosition
        {
            get { return InputState.mouse; }
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool anyKey
        {
            get { return InputState.held.Count > 0; }
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyValuePair<KeyCode, int> change in InputState.pressedAt)
                    if (InputState.IsNew(change.Value))
                        return true;
                return false;
            }
        }

        public static bool GetKey(KeyCode key)
        {
            return InputState.held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return InputState.pressedAt.TryGetValue(key, out int frame) && InputState.IsNew(frame);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return InputState.releasedAt.TryGetValue(key, out int frame) && InputState.IsNew(frame);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return GetKeyUp(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// An axis never set reads 0 in this stub, whereas Unity throws an ArgumentException for a
        /// name not set up in the Input Manager; a set value is also returned as it stands, with
        /// none of Unity's smoothing or sensitivity.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return InputState.axes.TryGetValue(axisName, out float value) ? value : 0f;
        }
    }

    /// <summary>
    /// Not Unity API: the input the stand-in reports, set by a host or a test. A press or release
    /// is "down"/"up" during the frame after it (the next EngineHost.Frame), as Unity reports input
    /// gathered between frames.
    /// </summary>
    public static class InputState
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly Dictionary<KeyCode, int> pressedAt = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<KeyCode, int> releasedAt = new Dictionary<KeyCode, int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector3 mouse;

        public static void Press(KeyCode key)
        {
            if (held.Add(key))
                pressedAt[key] = Time.frameCount;
        }

        public static void Release(KeyCode key)
        {
            if (held.Remove(key))
                releasedAt[key] = Time.frameCount;
        }

        /// <summary>Presses (0 left, 1 right, 2 middle) mouse button.</summary>
        public static void PressMouseButton(int button)
        {
            Press(KeyCode.Mouse0 + button);
        }

        public static void ReleaseMouseButton(int button)
        {
            Release(KeyCode.Mouse0 + button);
        }

        /// <summary>Moves the mouse to a position in pixels from the screen's bottom-left.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            mouse = position;
        }

        /// <summary>Sets an axis such as "Mouse ScrollWheel"; it keeps its value until set again.</summary>
        public static void SetAxis(string axisName, float value)
        {
            axes[axisName] = value;
        }

        /// <summary>Releases everything and clears the axes and the mouse position.</summary>
        public static void Clear()
        {
            held.Clear();
            pressedAt.Clear();
            releasedAt.Clear();
            axes.Clear();
            mouse = default(Vector3);
        }

        internal static bool IsNew(int changedInFrame)
        {
            return Time.frameCount == changedInFrame + 1;
        }
    }

    /// <summary>
    /// Only part of Unity's key codes is declared, with Unity's numbers; joystick buttons and mouse
    /// buttons past Mouse2 are not named, though KeyCode.Mouse0 + button still yields an unnamed
    /// value for a higher button.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Exclaim = 33,
        DoubleQuote = 34,
        Hash = 35,
        Dollar = 36,
        Ampersand = 38,
        Quote = 39,
        LeftParen = 40,
        RightParen = 41,
        Asterisk = 42,
        Plus = 43,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Colon = 58,
        Semicolon = 59,
        Less = 60,
        Equals = 61,
        Greater = 62,
        Question = 63,
        At = 64,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        Caret = 94,
        Underscore = 95,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadPeriod = 266,
        KeypadDivide = 267,
        KeypadMultiply = 268,
        KeypadMinus = 269,
        KeypadPlus = 270,
        KeypadEnter = 271,
        KeypadEquals = 272,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Numlock = 300,
        CapsLock = 301,
        ScrollLock = 302,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Print = 316,
        Menu = 319,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }
}
