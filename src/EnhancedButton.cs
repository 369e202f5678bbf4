/*
 * Gives a UI Image button press, release and hover feedback by tweening its scale and tint
 * relative to a base scale set in the editor. Pointer down and up both go through OnPress, which
 * picks a scale target, switches a white image to additive sprite mode with a black base colour,
 * tints it, and plays a tap sound on press. On release, a finish callback on the colour tweener
 * returns the image to normal or grayscale mode and white, so white marks an image at rest. Awake
 * must find an Image, or no tweeners are created.
 */
using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EnhancedButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    private Vector3 hover    = new Vector3(1.1f, 1.1f, 1.1f);

    [SerializeField]
    private Vector3 pressed  = new Vector3(0.9f, 0.9f, 0.9f);

    [SerializeField]
    private float duration   = 0.1f;

    [SerializeField]
    private Color hoverColor = new Color(0, 0, 0, 1f);

    [SerializeField]
    private Color pressedColor = new Color(0.37f, 0.37f, 0.37f, 1f);

    [SerializeField]
    private string audioClip = "tap";

    /// <summary>
    /// Resting scale that hover and pressed multiply. OnValidate keeps it equal to the editor
    /// localScale, while UpdateScale resets it to one.
    /// </summary>
    [SerializeField, HideInInspector]
    private Vector3 mScale = Vector3.one;

    private TweenScale scaleTweener;

    private TweenColor colorTweener;

    private Image image;

    private Image[] images;

    public  virtual void OnPointerDown(PointerEventData eventData) {
        OnPress(true, eventData);
    }

    public virtual void OnPointerUp(PointerEventData eventData) {
        OnPress(false, eventData);
    }

    private void OnValidate()
    {
        this.mScale = this.transform.localScale;
    }

    private void Awake()
    {
        this.image = GetComponent<Image>();

        if (!this.image) return;

        this.scaleTweener = this.GetComponent<TweenScale>() ?? this.gameObject.AddComponent<TweenScale>();
        this.scaleTweener.duration = this.duration;

        this.colorTweener = this.GetComponent<TweenColor>() ?? this.gameObject.AddComponent<TweenColor>();
        this.colorTweener.duration = this.duration;
        this.images = new [] {
            GetComponent<Image>(),
        };
    }

    public void UpdateScale()
    {
        // With mScale at one, hover and pressed become absolute scales: localScale (2,2,2) gives
        // hover (2,2,2) and pressed (1.9,1.9,1.9).
        this.mScale = Vector3.one;
        this.hover = this.transform.localScale;
        this.pressed = this.transform.localScale - new Vector3(0.1f, 0.1f, 0.1f);
    }

    private void OnDisable ()
    {
        if (this.scaleTweener)
        {
            // Returns the tweener's value to the resting scale and stops it when the button is
            // disabled.
            this.scaleTweener.value = this.mScale;
            this.scaleTweener.enabled = false;
        }
    }

    private void OnPress(bool isPressed, PointerEventData eventData) {
        // isOver is true when the pointer still hovers this object. A release over the button
        // settles at hover scale (mScale 1 and hover 1.1 give 1.1), and a release elsewhere
        // settles at mScale.
        var isOver = eventData.hovered.Find(g => g.Equals(gameObject)) != null;
        TweenScale.Begin(gameObject, this.duration, isPressed ? Vector3.Scale(this.mScale, this.pressed) : isOver ? Vector3.Scale(this.mScale, this.hover) : this.mScale)
              .method = UITweener.Method.EaseInOut;

        if (this.image && this.image.color == Color.white)
        {
            GUIManager.ToggleSpriteMode(this.images, GUIManager.SpriteMode.Additive);
            this.image.color = Color.black;
        }

        if (isPressed && !string.IsNullOrEmpty(this.audioClip))
        {
            AudioController.Play(this.audioClip);
        }

        if (this.image)
        {
            TweenColor.Begin(gameObject, this.duration, isPressed ? this.pressedColor : isOver ? this.hoverColor : Color.black);
        }

        if (!this.colorTweener)
            return;
        // Clearing first drops a restore callback left by an earlier release, so a press that
        // interrupts it keeps the additive tint.
        colorTweener.onFinished.Clear();
        if (!isPressed)
        {
            colorTweener.onFinished.Add(new EventDelegate(() =>
            {
                if (this.enabled)
                {
                    GUIManager.ToggleSpriteMode(this.images, GUIManager.SpriteMode.Normal);
                }
                else
                {
                    GUIManager.ToggleSpriteMode(this.images, GUIManager.SpriteMode.Grayscale);
                }
                this.image.color = Color.white;
            }));
        }
    }

    public void Pump()
    {
        if (this.image)
        {
            this.transform.localScale = Vector3.Scale(this.mScale, this.pressed);
            TweenScale.Begin(gameObject, 0.5f, Vector3.Scale(this.mScale, this.hover));
        }
    }

    public void OnHover (bool isOver, PointerEventData eventData)
    {
        if (eventData.pointerPress != null) return;

        TweenScale.Begin(gameObject, this.duration, isOver ? Vector3.Scale(this.mScale, this.hover) : this.mScale)
                  .method = UITweener.Method.EaseInOut;
    }
}
