// Stand-in for Unity's StandaloneInputModule handling a touch, as UnityEngine.StandIn.Pointer: Tap and Drag send the pointer events to an object as a finger would, with a plain estimate of where each object lies on screen.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn {
    public static class Pointer {
        /// <summary>The UI object under the finger while a tap or drag is delivered (EventSystem.IsPointerOverGameObject).</summary>
        internal static GameObject overUI;
        /// <summary>The last frame that sees the finger over overUI: the frame after the tap, when its press and release show in Input.</summary>
        static int overUIFrame = -1;
        internal static GameObject OverUI { get { return Time.frameCount <= overUIFrame ? overUI : null; } }
        internal static void Reset() { overUI = null; overUIFrame = -1; }
        /// <summary>Frames run between the moves of a drag, so scripts that poll Input while the finger is held see it move.</summary>
        public static int FramesPerDragStep = 1;
        /// <summary>The moves a drag makes from one object to the other.</summary>
        public static int DragSteps = 5;
        /// <summary>The event data of the last tap or drag, for a test to inspect.</summary>
        public static PointerEventData LastEventData { get; private set; }

        /// <summary>
        /// A tap on the object: pointer enter, pointer down (bubbling), pointer up and click on the pressed handler, then exit,
        /// as Unity's input module does for a touch. When no pointer handler takes it, the object gets OnMouseDown, OnMouseUp
        /// and OnMouseUpAsButton. False when the object cannot be tapped (see CanReceive).
        /// </summary>
        public static bool Tap(GameObject target) {
            if (!CanReceive(target)) return false;
            var data = NewEventData();
            var position = ScreenPoint(target);
            data.position = position;
            SetRaycast(data, target);
            InputSimulator.MoveMouse(position);
            InputSimulator.PressMouse(0);
            overUI = IsUI(target) ? target : null;
            overUIFrame = int.MaxValue;
            try {
                Press(data, target);
                bool handled = data.pointerPress != null;
                if (!handled) target.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                Release(data, target);
                if (!handled && target != null) {
                    target.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                    target.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                }
            } finally {
                overUIFrame = Time.frameCount + 1;
                InputSimulator.ReleaseMouse(0);
            }
            return true;
        }

        /// <summary>
        /// A drag from one object to the other: pointer down on the first, initialize-potential-drag, then a few moves
        /// (begin drag once past the drag threshold, drag events, enter and exit) toward the second with frames run between
        /// them, and the release over the second: pointer up, drop (bubbling), end drag, exit, as Unity's input module orders
        /// them. Objects with no pointer handlers get OnMouseDown, OnMouseDrag and OnMouseUp instead. False when either object
        /// cannot be reached (see Tap).
        /// </summary>
        public static bool Drag(GameObject from, GameObject to) {
            if (!CanReceive(from) || !CanReceive(to)) return false;
            var data = NewEventData();
            var start = ScreenPoint(from);
            var end = ScreenPoint(to);
            data.position = start;
            SetRaycast(data, from);
            InputSimulator.MoveMouse(start);
            InputSimulator.PressMouse(0);
            overUI = IsUI(from) ? from : null;
            overUIFrame = int.MaxValue;
            bool handled = true;
            try {
                Press(data, from);
                handled = data.pointerPress != null || data.pointerDrag != null;
                if (!handled) from.SendMessage("OnMouseDown", SendMessageOptions.DontRequireReceiver);
                RunFrames();

                // Too short a way to pass the drag threshold: the finger goes out and comes back.
                float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
                var detour = (end - start).magnitude < threshold * 2 ? new Vector2(threshold * 3, threshold * 3) : Vector2.zero;
                int steps = Mathf.Max(1, DragSteps);
                for (int i = 1; i <= steps; i++) {
                    float t = i / (float)steps;
                    var p = Vector2.Lerp(start, end, t) + detour * Mathf.Sin(t * Mathf.PI);
                    var over = i * 2 <= steps ? from : to;
                    if (over == null || !over.activeInHierarchy) over = null;
                    data.delta = p - data.position;
                    data.position = p;
                    SetRaycast(data, over);
                    overUI = over != null && IsUI(over) ? over : null;
                    InputSimulator.MoveMouse(p);
                    HandlePointerExitAndEnter(data, over);
                    ProcessDrag(data);
                    if (!handled && from != null) from.SendMessage("OnMouseDrag", SendMessageOptions.DontRequireReceiver);
                    RunFrames();
                }
                var target = to != null && to.activeInHierarchy ? to : null;
                SetRaycast(data, target);
                Release(data, target);
                if (!handled && from != null) {
                    from.SendMessage("OnMouseUp", SendMessageOptions.DontRequireReceiver);
                    if (from == to) from.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                }
            } finally {
                overUIFrame = Time.frameCount + 1;
                InputSimulator.ReleaseMouse(0);
            }
            return true;
        }

        static void RunFrames() { for (int i = 0; i < FramesPerDragStep; i++) Engine.Step(); }

        static PointerEventData NewEventData() {
            var data = new PointerEventData(EventSystem.current) { pointerId = 0, button = PointerEventData.InputButton.Left };
            LastEventData = data;
            return data;
        }

        static void SetRaycast(PointerEventData data, GameObject go) {
            BaseRaycaster module = null;
            if (go != null) module = go.GetComponentInParent<BaseRaycaster>();
            data.pointerCurrentRaycast = go == null ? new RaycastResult() : new RaycastResult {
                gameObject = go, module = module, screenPosition = data.position,
                worldPosition = go.transform.position, worldNormal = -go.transform.forward, distance = 0
            };
        }

        // ---- Unity's StandaloneInputModule, for a touch ----
        static void Press(PointerEventData data, GameObject currentOverGo) {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.useDragThreshold = true;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;

            DeselectIfSelectionChanged(currentOverGo, data);
            if (data.pointerEnter != currentOverGo) {
                HandlePointerExitAndEnter(data, currentOverGo);
                data.pointerEnter = currentOverGo;
            }
            var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
            if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            data.clickCount = 1;
            data.clickTime = Time.unscaledTime;
            data.pointerPress = newPressed;
            data.rawPointerPress = currentOverGo;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);
        }

        static void Release(PointerEventData data, GameObject currentOverGo) {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
            if (data.pointerPress != null && data.pointerPress == pointerUpHandler && data.eligibleForClick)
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            else if (data.pointerDrag != null && data.dragging)
                ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.dragging = false;
            data.pointerDrag = null;
            // A finger that lifts leaves: the exit that a touch device simulates.
            ExecuteEvents.ExecuteHierarchy(data.pointerEnter, data, ExecuteEvents.pointerExitHandler);
            data.pointerEnter = null;
            data.hovered.Clear();
        }

        static void ProcessDrag(PointerEventData data) {
            if (!data.IsPointerMoving() || data.pointerDrag == null) return;
            float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)) {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging) {
                if (data.pointerPress != data.pointerDrag) {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        static void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData data) {
            var es = EventSystem.current;
            if (es == null) return;
            var selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGO != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
        }

        static GameObject FindCommonRoot(GameObject g1, GameObject g2) {
            if (g1 == null || g2 == null) return null;
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        /// <summary>Exit to the objects the pointer left and enter to those it came over, up to their common ancestor.</summary>
        static void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget) {
            if (newEnterTarget == null || data.pointerEnter == null) {
                foreach (var h in data.hovered.ToArray()) ExecuteEvents.Execute(h, data, ExecuteEvents.pointerExitHandler);
                data.hovered.Clear();
                if (newEnterTarget == null) { data.pointerEnter = null; return; }
            }
            if (data.pointerEnter == newEnterTarget && newEnterTarget) return;
            var commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);
            if (data.pointerEnter != null) {
                for (var t = data.pointerEnter.transform; t != null; t = t.parent) {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                }
            }
            data.pointerEnter = newEnterTarget;
            if (newEnterTarget != null) {
                for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent) {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                }
            }
        }

        // ---- what a finger can reach ----
        /// <summary>Whether a finger can reach the object: active; no CanvasGroup above it blocks raycasts or forbids interaction; in a UI, no disabled Canvas above it, the nearest raycaster above it (if any) enabled and hitting it, and not only graphics that are not raycast targets.</summary>
        public static bool CanReceive(GameObject target) {
            if (target == null || !target.activeInHierarchy) return false;
            if (!CanvasGroup.GroupsAllowRaycasts(target.transform) || !CanvasGroup.GroupsAllowInteraction(target.transform)) return false;
            if (!IsUI(target)) return true;
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Canvas>()) if (!c.enabled) return false;
            // The nearest raycaster above decides: when it is disabled (as a bubble turns its own off), or its raycast
            // leaves the object out, nothing there is hit.
            for (var t = target.transform; t != null; t = t.parent) {
                var raycasters = t.GetComponents<BaseRaycaster>();
                if (raycasters.Length == 0) continue;
                bool anyEnabled = false;
                foreach (var r in raycasters) if (r.enabled && Hits(r, target)) anyEnabled = true;
                if (!anyEnabled) return false;
                break;
            }
            var graphics = target.GetComponentsInChildren<Graphic>();
            if (graphics.Length == 0) return true;
            foreach (var g in graphics) if (g.enabled && g.raycastTarget) return true;
            return false;
        }

        static bool Hits(BaseRaycaster raycaster, GameObject target) {
            var data = NewEventData();
            SetRaycast(data, target);
            var hits = new List<RaycastResult>();
            raycaster.Raycast(data, hits);
            return hits.Exists(h => h.gameObject == target);
        }

        /// <summary>An object in a UI: a RectTransform under a Canvas.</summary>
        public static bool IsUI(GameObject go) {
            return go != null && go.GetComponentInParent<Canvas>() != null;
        }

        // ---- where things are on screen (a plain estimate) ----
        /// <summary>The screen point a finger touches the object at: its rect's centre for a screen-space UI object, else its position through Camera.main
        /// or, when another object hides that point, the middle or the top of its collider where the camera sees it.</summary>
        public static Vector2 ScreenPoint(GameObject go) {
            var point = ScreenRect(go).center;
            var cam = Camera.main;
            var collider = go != null && !(go.transform is RectTransform) ? go.GetComponentInChildren<Collider>() : null;
            if (cam == null || collider == null) return point;
            var b = collider.bounds;
            foreach (var world in new[] { go.transform.position, b.center, b.center + Vector3.up * b.extents.y }) {
                Vector2 p = cam.WorldToScreenPoint(world);
                if (!Physics.Raycast(cam.ScreenPointToRay(p), out var hit) || hit.collider.transform.IsChildOf(go.transform)) return p;
            }
            return point;
        }

        /// <summary>
        /// The object's rect on screen, in pixels from the bottom left. A UI object's rect is placed by its anchors and
        /// anchoredPosition (or its localPosition when its anchoredPosition is zero) in its parents' rects, up to the root
        /// canvas, which covers the screen. Any other object is a point: its position through Camera.main, or its x and y.
        /// </summary>
        public static Rect ScreenRect(GameObject go) {
            if (go == null) return new Rect();
            var rt = go.transform as RectTransform;
            var canvas = RootCanvas(go.transform);
            if (rt != null && canvas != null && canvas.renderMode != RenderMode.WorldSpace) {
                canvas.SyncRoot();
                var root = (RectTransform)canvas.transform;
                var local = RectIn(rt, root);
                var rootRect = root.rect;
                float s = canvas.scaleFactor > 0 ? canvas.scaleFactor : 1f;
                return new Rect((local.min - rootRect.min) * s, local.size * s);
            }
            var world = go.transform.position;
            var cam = Camera.main;
            if (cam != null) {
                var p = cam.WorldToScreenPoint(world);
                return new Rect(p.x, p.y, 0, 0);
            }
            return new Rect(world.x, world.y, 0, 0);
        }

        /// <summary>A local point in the rect from a screen point, by the same estimate.</summary>
        internal static Vector2 ScreenToLocal(RectTransform rt, Vector2 screen) {
            if (rt == null) return screen;
            var r = rt.rect;
            var sr = ScreenRect(rt.gameObject);
            var canvas = RootCanvas(rt);
            float s = canvas != null && canvas.scaleFactor > 0 ? canvas.scaleFactor : 1f;
            float fx = r.width > 0 && sr.width > 0 ? sr.width / r.width : s;
            float fy = r.height > 0 && sr.height > 0 ? sr.height / r.height : s;
            return new Vector2(r.center.x + (screen.x - sr.center.x) / fx, r.center.y + (screen.y - sr.center.y) / fy);
        }

        static Canvas RootCanvas(Transform t) {
            Canvas found = null;
            for (; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null && c.enabled) found = c; }
            return found;
        }

        /// <summary>The rect of rt in the space of its ancestor (relative to the ancestor's pivot).</summary>
        static Rect RectIn(RectTransform rt, Transform ancestor) {
            var r = rt.rect;
            Vector2 min = r.min, max = r.max;
            var t = rt;
            while (t != ancestor) {
                var parent = t.parent as RectTransform;
                if (parent == null) break;
                var pr = parent.rect;
                var anchorPoint = new Vector2(Mathf.Lerp(t.anchorMin.x, t.anchorMax.x, t.pivot.x), Mathf.Lerp(t.anchorMin.y, t.anchorMax.y, t.pivot.y));
                var pivotPosition = pr.min + Vector2.Scale(pr.size, anchorPoint) + t.anchoredPosition;
                if (t.anchoredPosition == Vector2.zero && (Vector2)t.localPosition != Vector2.zero) pivotPosition = t.localPosition;
                var scale = (Vector2)t.localScale;
                var a = pivotPosition + Vector2.Scale(min, scale);
                var b = pivotPosition + Vector2.Scale(max, scale);
                min = Vector2.Min(a, b);
                max = Vector2.Max(a, b);
                t = parent;
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
