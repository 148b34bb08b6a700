// Stand-in for input: the Unity engine's Input and KeyCode, Rewired's player actions and controllers,
// and the standard assets' CrossPlatformInputManager. Written for this project, not their code. The
// host sets the state through Engine; a Down is true only in the frame of the press.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Minus = 45,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }

    public static class Input
    {
        // Presses are queued by the host and become the Downs of the next frame.
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, bool> actions = new Dictionary<string, bool>();
        internal static readonly HashSet<string> actionsPressed = new HashSet<string>(), actionsDown = new HashSet<string>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Vector2 guiMouse;
        internal static bool mouseHeld, mouseDown, clickQueued;
        internal static Rewired.ControllerType? lastController;

        internal static void Reset()
        {
            held.Clear(); down.Clear(); pressed.Clear();
            actions.Clear(); actionsPressed.Clear(); actionsDown.Clear(); axes.Clear();
            guiMouse = Vector2.zero;
            mouseHeld = mouseDown = clickQueued = false;
            lastController = null;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            actionsDown.Clear();
            actionsDown.UnionWith(actionsPressed);
            actionsPressed.Clear();
            mouseHeld = mouseDown = clickQueued;
            GUI.clickPending = clickQueued;
            clickQueued = false;
        }

        internal static void EndFrame()
        {
            held.ExceptWith(down);
            mouseHeld = mouseDown = false;
            GUI.clickPending = false;
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool anyKeyDown { get { return down.Count > 0 || mouseDown || actionsDown.Count > 0; } }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
        public static Vector3 mousePosition { get { return new Vector3(guiMouse.x, Screen.height - guiMouse.y, 0); } }
        public static Vector2 mouseScrollDelta { get; internal set; }
    }

    public static partial class Engine
    {
        /// <summary>Presses keys together for the next frame; they are released after it.</summary>
        public static void PressKeys(params KeyCode[] keys)
        {
            foreach (KeyCode k in keys)
            {
                Input.held.Add(k);
                Input.pressed.Add(k);
            }
            Input.lastController = Rewired.ControllerType.Keyboard;
        }

        /// <summary>Holds or releases a Rewired action, as its bound key would.</summary>
        public static void SetAction(string action, bool held)
        {
            if (held && !Input.actions.GetValueOrDefault(action))
                Input.actionsPressed.Add(action);
            Input.actions[action] = held;
            Input.lastController = Rewired.ControllerType.Keyboard;
        }

        /// <summary>Sets an axis; the look and zoom axes come from the mouse.</summary>
        public static void SetAxis(string axis, float value)
        {
            Input.axes[axis] = value;
            if (axis.StartsWith("Mouse") || axis == "Zoom")
                Input.lastController = Rewired.ControllerType.Mouse;
        }

        /// <summary>A left click at a GUI point (y down) in the next frame; the pointer stays there.</summary>
        public static void Click(Vector2 guiPosition)
        {
            Input.guiMouse = guiPosition;
            Input.clickQueued = true;
            Input.lastController = Rewired.ControllerType.Mouse;
        }
    }
}

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick }

    public class Controller
    {
        public ControllerType type { get; internal set; }
    }

    public class Player
    {
        public class ControllerHelper
        {
            public Controller GetLastActiveController()
            {
                return Input.lastController.HasValue ? new Controller { type = Input.lastController.Value } : null;
            }
        }

        public ControllerHelper controllers { get; } = new ControllerHelper();

        public bool GetButton(string action) { return Input.actions.TryGetValue(action, out bool held) && held; }
        public bool GetButtonDown(string action) { return Input.actionsDown.Contains(action); }
        public float GetAxis(string action) { return Input.axes.TryGetValue(action, out float v) ? v : 0f; }
    }

    public static class ReInput
    {
        public class PlayerHelper
        {
            readonly Player player = new Player();
            public Player GetPlayer(int playerId) { return player; }
        }

        public static PlayerHelper players { get; } = new PlayerHelper();
    }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) { return Input.axes.TryGetValue(name, out float v) ? v : 0f; }
    }
}
