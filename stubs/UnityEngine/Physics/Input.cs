// Stand-in for Unity's UnityEngine.Input: the mouse as state that the host or a test sets through StandIn.InputSimulator.
namespace UnityEngine {
    /// <summary>What the player does with the mouse, as StandIn.InputSimulator sets it.</summary>
    public static class Input {
        internal static Vector3 mousePositionValue;
        internal static readonly bool[] held = new bool[3];

        public static Vector3 mousePosition { get { return mousePositionValue; } }
        public static bool GetMouseButton(int button) { return button >= 0 && button < held.Length && held[button]; }
    }
}

namespace UnityEngine.StandIn {
    /// <summary>Sets what Input reports: the host's tap and drag, or a test's.</summary>
    public static class InputSimulator {
        public static void MoveMouse(Vector2 screenPosition) { Input.mousePositionValue = new Vector3(screenPosition.x, screenPosition.y, 0f); }
        public static void PressMouse(int button = 0) { Input.held[button] = true; }
        public static void ReleaseMouse(int button = 0) { Input.held[button] = false; }
    }
}
