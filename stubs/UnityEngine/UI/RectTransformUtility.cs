// Stand-in for Unity's UnityEngine.RectTransformUtility: screen points to and from rects through their transforms and a camera (none for an overlay canvas), as Unity computes them.
namespace UnityEngine {
    public static class RectTransformUtility {
        /// <summary>Through the camera, or straight along +z from 100 units in front of the screen point without one.</summary>
        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            Vector3 pos = screenPos;
            pos.z -= 100f;
            return new Ray(pos, Vector3.forward);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            return cam.WorldToScreenPoint(worldPoint);
        }
        /// <summary>Where the ray through the screen point meets the rect's plane.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
            worldPoint = Vector2.zero;
            var ray = ScreenPointToRay(cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float dist;
            if (!plane.Raycast(ray, out dist)) return false;
            worldPoint = ray.GetPoint(dist);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            localPoint = Vector2.zero;
            Vector3 worldPoint;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out worldPoint)) return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
            Vector2 local;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local) && rect.rect.Contains(local);
        }
        /// <summary>
        /// Both methods return their input unchanged, while Unity snaps to whole pixels on a
        /// pixel-perfect canvas.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
        public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }
        /// <summary>
        /// Only the child's own four corners are counted, while Unity's version also takes in the
        /// RectTransforms beneath the child.
        /// </summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child) {
            var rt = child as RectTransform;
            if (rt == null) return new Bounds(Vector3.zero, Vector3.zero);
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var toLocal = root.worldToLocalMatrix;
            var b = new Bounds(toLocal.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) b.Encapsulate(toLocal.MultiplyPoint3x4(corners[i]));
            return b;
        }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) { return CalculateRelativeRectTransformBounds(trans, trans); }
        public static void FlipLayoutOnAxis(RectTransform rect, int axis, bool keepPositioning, bool recursive) {
            if (rect == null) return;
            if (recursive) foreach (Transform child in rect) FlipLayoutOnAxis(child as RectTransform, axis, false, true);
            var pivot = rect.pivot; pivot[axis] = 1f - pivot[axis]; rect.pivot = pivot;
            if (keepPositioning) return;
            var anchoredPosition = rect.anchoredPosition; anchoredPosition[axis] = -anchoredPosition[axis]; rect.anchoredPosition = anchoredPosition;
            var anchorMin = rect.anchorMin; var anchorMax = rect.anchorMax;
            float temp = anchorMin[axis]; anchorMin[axis] = 1 - anchorMax[axis]; anchorMax[axis] = 1 - temp;
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax;
        }
        public static void FlipLayoutAxes(RectTransform rect, bool keepPositioning, bool recursive) {
            if (rect == null) return;
            if (recursive) foreach (Transform child in rect) FlipLayoutAxes(child as RectTransform, false, true);
            rect.pivot = new Vector2(rect.pivot.y, rect.pivot.x);
            if (keepPositioning) return;
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.y, rect.anchoredPosition.x);
            rect.sizeDelta = new Vector2(rect.sizeDelta.y, rect.sizeDelta.x);
            rect.anchorMin = new Vector2(rect.anchorMin.y, rect.anchorMin.x);
            rect.anchorMax = new Vector2(rect.anchorMax.y, rect.anchorMax.x);
        }
    }
}
