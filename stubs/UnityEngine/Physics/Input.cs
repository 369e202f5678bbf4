// Stand-in for Unity's UnityEngine.Input, Touch and TouchPhase: the mouse and touches as state that the host or a test sets through StandIn.InputSimulator.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public struct Touch {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
    }

    /// <summary>
    /// What the player does with the mouse and fingers, as StandIn.InputSimulator sets it. A press or release made
    /// between frames shows in GetMouseButtonDown/Up during the next frame only.
    /// </summary>
    public static class Input {
        internal static Vector3 mousePositionValue;
        internal static readonly bool[] held = new bool[3];
        internal static readonly int[] downFrame = { -1, -1, -1 };
        internal static readonly int[] upFrame = { -1, -1, -1 };
        internal static readonly List<Touch> touchList = new List<Touch>();

        public static Vector3 mousePosition { get { return mousePositionValue; } }
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool mousePresent { get { return true; } }
        public static bool GetMouseButton(int button) { return button >= 0 && button < held.Length && held[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < held.Length && downFrame[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < held.Length && upFrame[button] == Time.frameCount; }
        public static bool anyKey { get { return held.Any(h => h); } }
        public static bool anyKeyDown { get { return downFrame.Any(f => f == Time.frameCount); } }

        public static int touchCount { get { return touchList.Count; } }
        public static Touch GetTouch(int index) {
            if (index < 0 || index >= touchList.Count) throw new ArgumentException("Index out of bounds.");
            return touchList[index];
        }
        public static Touch[] touches { get { return touchList.ToArray(); } }
        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
    }
}

namespace UnityEngine.StandIn {
    /// <summary>Sets what Input reports: the host's tap and drag, or a test's.</summary>
    public static class InputSimulator {
        /// <summary>The frame that a change made now shows in: the next one.</summary>
        static int NextFrame { get { return Time.frameCount + 1; } }

        public static void MoveMouse(Vector2 screenPosition) { Input.mousePositionValue = new Vector3(screenPosition.x, screenPosition.y, 0f); }
        public static void PressMouse(int button = 0) {
            if (Input.held[button]) return;
            Input.held[button] = true;
            Input.downFrame[button] = NextFrame;
        }
        public static void ReleaseMouse(int button = 0) {
            if (!Input.held[button]) return;
            Input.held[button] = false;
            Input.upFrame[button] = NextFrame;
        }
        /// <summary>The touches that Input reports from now on (each with its phase, as the test means it).</summary>
        public static void SetTouches(params Touch[] touches) {
            Input.touchList.Clear();
            Input.touchList.AddRange(touches ?? new Touch[0]);
        }
        /// <summary>No button held, no touch, the mouse at the origin.</summary>
        public static void Reset() {
            Input.mousePositionValue = Vector3.zero;
            for (int i = 0; i < Input.held.Length; i++) { Input.held[i] = false; Input.downFrame[i] = -1; Input.upFrame[i] = -1; }
            Input.touchList.Clear();
        }
    }
}
