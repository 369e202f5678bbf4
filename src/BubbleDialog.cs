/*
 * Tutorial speech bubble attached to an entity's bubble node. Show reuses the dialog in the
 * entity's "dlg" group or creates one. Init binds the dialog to a tutorial stage, text and next
 * callback. Update slides the inner panel sideways to follow the entity's screen position. Close
 * plays the Hide animation, and AnimatorFinish, called at its end, removes the group. A static
 * list of enabled dialogs lets Hide close every dialog that belongs to one tutorial stage.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

public class BubbleDialog : Bubble, IPointerClickHandler
{
    const string DialogCategory = "dlg";
    /// <summary>
    /// Dialogs are added to this list in OnEnable and removed in OnDisable.
    /// </summary>
    static List<BubbleDialog> Opened = new List<BubbleDialog>();
    public ITutorialStageController OwnerTutorial { get; private set; }
    public Text Text;
    public Animation Anims;
    public Button NextButton;
    public GraphicRaycaster Raycaster;
    public Transform CameraTarget;
    public RectTransform MoveableBubble;
    Action onNext;
    bool isClosing;
    float currentPos;

    /// <summary>
    /// When a speaker prefab is given and the target is null or was built from another prefab, the
    /// first entity of the active player built from that prefab replaces it. If no such entity
    /// exists, the original target is returned, possibly null.
    /// </summary>
    public static Mimenia.SDK.Entities.EntityBase GetTarget(Mimenia.SDK.Entities.EntityBase _target, GameObject _speakerPrefab)
    {
        if (_speakerPrefab != null)
        {
            if (_target == null || _target.EntityData.prefab != _speakerPrefab)
            {
                Mimenia.SDK.Entities.EntityBase ent = Mimenia.SDK.Player.Active.Entities.GetEntity((Mimenia.SDK.Entities.EntityBase _e) => _e.EntityData.prefab == _speakerPrefab);
                if (ent != null)
                {
                    _target = ent;
                }

            }
        }
        return _target;
    }

    public static BubbleDialog Show(Mimenia.SDK.Entities.EntityBase _target, ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, System.Action _onNext)
    {
        // A null target yields a null dialog, so callers must check the result.
        if (_target == null)
        {
            return null;
        }
        if (_target.ViewObject == null)
        {
            _target.ViewObjectCreate();
        }

        BubbleDialog dialog = null;
        BubbleGroup bg = Bubbles.Get(_target.BubbleNode, DialogCategory);
        if (bg != null)
        {
            dialog = bg.bubbles.First(null) as BubbleDialog;
        }
        if (dialog == null)
        {
            // Only when the group has no dialog is a new one instantiated from the tutorial prefab
            // and shown under the dialog category.
            dialog = Bubbles.BPrefab(UITutorialInterface.DialogBubblePrefab.gameObject).GetComponent<BubbleDialog>();
            Bubbles.ShowCustom(_target.BubbleNode, DialogCategory, dialog);
        }

        dialog.Init(_owner, _text, _closeOnAnyClick, _showButton, _onNext);


        if (dialog.CameraTarget != null)
        {
            GameCamera.instance.Follow(dialog.CameraTarget);
        }

        return dialog;
    }
    public static void Hide(ITutorialStageController _owner)
    {
        for (int i = Opened.Count - 1; i >= 0; i--)
        {
            if (Opened[i].OwnerTutorial == _owner)
            {
                Opened[i].Close();
            }
        }
    }

    public void Init(ITutorialStageController _owner, string _text, bool _closeOnAnyClick, bool _showButton, System.Action _onNext)
    {
        // The old stage is unsubscribed before the new one is subscribed, so a reused dialog is
        // not closed by a stage it no longer serves. _owner must be non-null because its
        // OnStopEvent is accessed.
        if (OwnerTutorial != null)
        {
            OwnerTutorial.OnStopEvent -= Close;
        }
        OwnerTutorial = _owner;

        OwnerTutorial.OnStopEvent += Close;
        // A dialog reused while it is hiding is brought back by stopping the Hide animation and
        // playing Show.
        if (isClosing)
        {
            isClosing = false;
            Anims.Stop();
            Anims.Play("Show");
        }

        NextButton.gameObject.SetActive(_showButton);
        // The raycaster is enabled only together with the button, so clicks on the bubble itself
        // register only in that case.
        Raycaster.enabled = _showButton;

        // Removing the handler first keeps it from being added twice when Init runs again on the
        // same dialog.
        GameCamera.OnClick -= CloseOnAnyClick;
        if (_closeOnAnyClick)
        {
            GameCamera.OnClick += CloseOnAnyClick;
        }

        isClosing = false;
        Text.text = _text;
        SetPosition(GetDesiredPos());
        // The previous onNext is passed to Execute before the new one is stored, so reusing a
        // dialog finishes the step it was showing.
        onNext.Execute();
        onNext = _onNext;
    }

    //-0.5: top\left; 0:center; 0.5: bottom\right
    public void SetPosition(float _percentage)
    {
        _percentage = Mathf.Clamp(_percentage, -0.5f, 0.5f);
        currentPos = _percentage;
        Vector2 pos = MoveableBubble.anchoredPosition;
        // With a parent 400 wide, -0.5 gives x = 0, 0 gives x = -200 and 0.5 gives x = -400.
        pos.x = ((RectTransform)MoveableBubble.parent).rect.width * (-_percentage - 0.5f);
        MoveableBubble.anchoredPosition = pos;
    }

    float GetDesiredPos()
    {
        // Maps the bubble's screen x to a range of -1 at the left edge, 0 at the centre and 1 at
        // the right edge. SetPosition then clamps this to ±0.5.
        return ((GameCamera.instance.camera.WorldToScreenPoint(transform.position).x / Screen.width) - 0.5f) * 2;
    }

    private void Update()
    {
        float desiredPosition = GetDesiredPos();
        // Dead zone: the panel stays put until the gap exceeds 0.3. Beyond that the speed grows
        // with the square root of the excess, capped at 1, so a gap of 0.55 gives 0.5.
        float dumping = Mathf.Min(Mathf.Pow(Mathf.Max(0, Mathf.Abs(desiredPosition - currentPos) - 0.3f), 0.5f), 1);
        if (dumping > 0)
        {
            SetPosition(Mathf.Lerp(currentPos, desiredPosition, dumping * 10 * Time.deltaTime));
        }
    }


    void Close(ITutorialStageController _tutorialStageController)
    {
        if (OwnerTutorial == _tutorialStageController)
        {
            Close();
        }
    }

    public void Close()
    {
        // Repeat calls do nothing until Init clears isClosing, so onNext runs only once per Close.
        if (isClosing) return;
        onNext.Execute();
        onNext = null;
        isClosing = true;
        Anims.Play("Hide");
    }

    public void AnimatorFinish()
    {
        // Called at the end of the Hide animation. It hides the owning group after 0.01 seconds.
        Bubbles.Hide(Owner, 0.01f);
    }

    void OnEnable()
    {
        Opened.Add(this);
        Anims.Play("Show");
    }

    void OnDisable()
    {
        if (OwnerTutorial != null)
        {
            OwnerTutorial.OnStopEvent -= Close;
        }
        OwnerTutorial = null;
        // Disabling also runs any pending onNext and drops every subscription, so a dialog that
        // disappears without Close still runs its callback.
        onNext.Execute();
        onNext = null;
        Opened.Remove(this);
        GameCamera.OnClick -= CloseOnAnyClick;
    }

    void CloseOnAnyClick(Transform _transform)
    {
        Close();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only clicks that the event system marks as eligible close the dialog.
        if (eventData.eligibleForClick)
        {
            Close();
        }
    }
}
