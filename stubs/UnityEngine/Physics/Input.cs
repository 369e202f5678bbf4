// Stand-in for Unity's UnityEngine.Input: the mouse as state that the host or a test sets through StandIn.InputSimulator.
namespace UnityEngine {
    /// <summary>
    /// What the player does with the mouse, as StandIn.InputSimulator sets it. A press or release made
    /// between frames shows in GetMouseButtonDown/Up during the next frame only.
    /// </summary>
    public static class Input {
        internal static Vector3 mousePositionValue;
        internal static readonly bool[] held = new bool[3];
        internal static readonly int[] downFrame = { -1, -1, -1 };
        internal static readonly int[] upFrame = { -1, -1, -1 };

        public static Vector3 mousePosition { get { return mousePositionValue; } }
        public static bool GetMouseButton(int button) { return button >= 0 && button < held.Length && held[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < held.Length && downFrame[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < held.Length && upFrame[button] == Time.frameCount; }
    }
}

namespace UnityEngine.StandIn {
    /// <summary>Sets what Input reports: the host's tap and drag, or a test's.</summary>
    public static class InputSimulator {
        public static void MoveMouse(Vector2 screenPosition) { Input.mousePositionValue = new Vector3(screenPosition.x, screenPosition.y, 0f); }
        public static void PressMouse(int button = 0) {
            if (Input.held[button]) return;
            Input.held[button] = true;
            Input.downFrame[button] = Time.frameCount + 1;
        }
        public static void ReleaseMouse(int button = 0) {
            if (!Input.held[button]) return;
            Input.held[button] = false;
            Input.upFrame[button] = Time.frameCount + 1;
        }
        /// <summary>No button held, the mouse at the origin.</summary>
        public static void Reset() {
            Input.mousePositionValue = Vector3.zero;
            for (int i = 0; i < Input.held.Length; i++) { Input.held[i] = false; Input.downFrame[i] = -1; Input.upFrame[i] = -1; }
        }
    }
}
