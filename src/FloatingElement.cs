/*
 * Keeps a UI element positioned over one or more targets, either world objects or other UI rects,
 * by projecting each target into the parent canvas's local space every LateUpdate. With several
 * targets, the fractional CurrentTarget picks two neighbours and blends between their positions
 * with the left one's easing function. Targets whose transform is gone are dropped, and once none
 * remain FloatingGUI.CheckUnused is called instead of moving. The element fades in through a
 * TweenAlpha on enable, and Set can reparent it beside the window that owns a GUI target.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using System;

public class FloatingElement : SpawnableUI
{
    protected TweenAlpha          alphaTweener;
    protected RectTransform       rectTransform;
    protected RectTransform       canvasRectT;

    protected  class TargetElement
    {
        public Transform Target;
        public Vector3 Offset;
        public UISpace Space;
        public Easing.EaseFunction Tweener;

        public TargetElement (Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null)
        {
            this.Target = _target;
            this.Offset = _offset;
            // Space is chosen by type: a RectTransform target is treated as GUI, and anything
            // else, including null, as world space.
            this.Space  = (_target as RectTransform) != null ? UISpace.GuiSpace : UISpace.WorldSpace;
            this.Tweener = _tweener ?? Easing.linear;
            
            if (Space == UISpace.GuiSpace) {
                var rectTarget = (RectTransform)Target;
                var size = (Vector3)rectTarget.sizeDelta;
                // For GUI targets the offset becomes relative to the rect's centre in half-size
                // units: size (200,100), pivot (0,0) and offset (1,0) give (100,50) + (100,0) =
                // (200,50), the middle of the right edge.
                Offset  = Vector3.Scale(size, -rectTarget.pivot + Vector2.one*0.5f ) + Vector3.Scale(Offset, size) * 0.5f;
            }
        }

        public float Ease(float _left, float _right, float _value)
        {
            return this.Tweener(_left, _right, _value);
        }

        public Vector2 Ease (Vector2 _left, Vector2 _right, float _value)
        {
            return new Vector2(this.Tweener(_left.x, _right.x, _value), this.Tweener(_left.y, _right.y, _value));
        }

        public Vector3 Ease (Vector3 _left, Vector3 _right, float _value)
        {
            return new Vector3(this.Tweener(_left.x, _right.x, _value), this.Tweener(_left.y, _right.y, _value), this.Tweener(_left.z, _right.z, _value));
        }

        /// <summary>
        /// Returns zero for a destroyed target, though LateUpdate removes such targets before
        /// projecting.
        /// </summary>
        public Vector2 GetPosition(RectTransform _uiTarget)
        {
            if (Target == null)
            {
                return Vector2.zero;
            }

            return FloatingElement.GetPosition(this.Target.position, Offset, _uiTarget, this.Space);
        }
    }

    /// <summary>
    /// Fallback returned by GetTarget when the list is empty, giving world space, no target and
    /// zero offset.
    /// </summary>
    private static TargetElement nullTarget = new TargetElement(null, Vector3.zero, null);
    
    protected List<TargetElement> Targets = new List<TargetElement>();
    private   float               currentTarget;

    [NonSerialized]
    public bool     IsActive       = true;
    [NonSerialized]
    public bool     IsVisible      = true;

    public UISpace  Space {
        get {
            return GetTarget(0).Space;
        }
    }

    public Transform Target {
        get {
            return GetTarget(0).Target;
        }
    }

    public Vector3   Offset {
        get {
            return GetTarget(0).Offset;
        }
    }

    protected float  CurrentTarget {
        get {
            return this.currentTarget;
        }
        set {
            this.currentTarget = Mathf.Clamp(value, 0, Targets.Count - 1);
        }
    }

    public static Vector2 GetPosition (
        Vector3     _position, 
        Vector3     _offset, 
        RectTransform _uiTarget, 
        UISpace     _space = UISpace.WorldSpace
    ) {
        // World targets are projected with the main camera and the offset is added in canvas units
        // after projecting.
        if (_space == UISpace.WorldSpace) {
            var result = RectTransformUtility.WorldToScreenPoint(UnityEngine.Camera.main, _position);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, result, HUD.Camera, out result);
            
            return result + (Vector2)_offset;
        }

        // GUI targets add the offset in world units before projecting through HUD.Camera.
        var output = RectTransformUtility.WorldToScreenPoint(HUD.Camera, _position + _offset);
        
        RectTransformUtility.ScreenPointToLocalPointInRectangle(_uiTarget, output, HUD.Camera, out output);
        
        return output;
    }

    protected virtual void Awake() {
        alphaTweener = GetComponent<TweenAlpha>();
        // Requires a TweenAlpha on the same object and sets a 0.2 second fade.
        alphaTweener.duration = 0.2f;

        rectTransform = transform as RectTransform;
    }

    private void OnTransformParentChanged() {
        if (transform.parent) {
            // Tracks the new parent so projections land in its local space.
            canvasRectT = transform.parent.GetComponent<RectTransform>();
        }
    }

    protected virtual void OnEnable() {
        alphaTweener.ResetToBeginning();        
        alphaTweener.PlayForward();
    }

    protected virtual void OnDisable() {}

    protected virtual void OnShow() {}

    protected virtual void OnHide() {}


    public void Show() {
        OnShow();

        alphaTweener.PlayForward();
        // Clearing onFinished drops any callback set on the fade.
        alphaTweener.onFinished = null;
    }

    public void Hide() {
        OnHide();
        Despawn();
    }

    protected TargetElement GetTarget(int _index) {
        if (Targets.Count == 0) {
            return nullTarget;
        }

        // Out-of-range indices fall back to the nearest end, which is how LateUpdate's index + 1
        // reads the last target again.
        _index = Mathf.Clamp(_index, 0, Targets.Count - 1);

        return Targets[_index];
    }

    public virtual void Set(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null) {
        var targetRectT = _target as RectTransform;

        if (targetRectT != null) {
            var targetUI = targetRectT.GetComponentsInParent<WindowBase>(true).First(null);

            if (targetUI != null) {
                // Placed right after the window in its parent so it is drawn above it.
                var index = targetUI.transform.GetSiblingIndex();

                transform.SetParent(targetUI.transform.parent, false);
                transform.SetSiblingIndex(index + 1);
            }
        }
        // Requires a parent; the canvas rect is read from it even when no window reparenting
        // happened.
        canvasRectT = transform.parent.GetComponent<RectTransform>();

        // Set replaces all targets with one, while Add appends further targets to blend through.
        Targets.Clear();
        Add(_target, _offset, _tweener);
    }

    public virtual void Add(Transform _target, Vector3 _offset, Easing.EaseFunction _tweener = null) {
        Targets.Add(new TargetElement(_target, _offset, _tweener));
    }

    protected virtual void OnUpdate(TargetElement _left, TargetElement _right, float _mix) {}

    void LateUpdate() {

        // Iterates backwards so RemoveAt does not skip the element after a removed one.
        for (int i = Targets.Count - 1; i >= 0; --i) {
            if (Targets[i].Target == null) {
                Targets.RemoveAt(i);
            }
        }

        if (Targets.Count == 0) {
            FloatingGUI.CheckUnused();

            return;
        }
        Vector2 result;
        if (Targets.Count > 1) {
            int       currentIndex  = Mathf.FloorToInt(CurrentTarget);
            TargetElement left            = GetTarget(currentIndex);
            TargetElement right           = GetTarget(currentIndex + 1);
            // CurrentTarget 1.25 with three targets gives left index 1, right index 2 and mix
            // 0.25. At the clamped end, 2.0 gives index 2 for both and mix 0.
            float     mix             = CurrentTarget - currentIndex;

            result = left.Ease(
                left.GetPosition(this.canvasRectT),
                right.GetPosition(this.canvasRectT),
                mix
            );

            OnUpdate(left, right, mix);
        } else {
            TargetElement left = GetTarget(0);

            result = left.GetPosition(this.canvasRectT);

            OnUpdate(left, left, 0);
        }

        this.rectTransform.localPosition = result;
    }
}
