/*
 * Singleton popup for tutorial hints. Static Show sets the text, the step callback and the anchor
 * corner, then shows either a mob portrait in the panel or a tail pointing at a world entity.
 * Show, NextStep and OnClose each clear OnNext as they run it. A close request through TryClose is
 * delayed two frames by a coroutine, which Show and OnOpen cancel, so a hint shown right after
 * that request keeps the window open. AttachTailRoutine follows its target every frame until the
 * target is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Pathfinding.RVO;
using Candlelight;

public class UITutorialInterface : WindowBase {

    public enum TutorialPosition : int {
        TopLeft, TopRight, BottomLeft, BottomRight, OverHead, Top, Bottom
    }

    /// <summary>
    /// Hides a base member of the same name and reads the singleton, so it needs Awake to have run.
    /// </summary>
    public new static Button NextButton { get { return instance.nextButton; } }

    [SerializeField] private Button nextButton;
    [SerializeField] private Text text;
    [SerializeField] private GameObject defaultMob;
    [SerializeField] private GameObject place;
    [SerializeField] private GameObject dialogBubble;

    [SerializeField] private BubbleDialog dialogBubblePrefab;

    [SerializeField] private RectTransform tail;

    [SerializeField] private GameObject mobPanel;
    [SerializeField] private RectTransform mainPanel;

    [SerializeField, PropertyBackingField("Position")] private TutorialPosition position;
    private static UITutorialInterface instance;
    /// <summary>
    /// True for one frame after Show, so Hide(true) called in that frame leaves the fresh hint
    /// open.
    /// </summary>
    private bool justShown = false;
    private Coroutine CloseRoutine;
    [SerializeField]
    private float animDelay = 8f;
    private Coroutine tailRoutine = null;
    public GameObject mobParent;
    private Coroutine animationRoutine;
    private List<GameObject> allMobs = new List<GameObject>();
    private event Action OnNext;

    public static BubbleDialog DialogBubblePrefab {
        get { return instance.dialogBubblePrefab; }
    }

    private EntityBase speakerMob;
    private EntityState prevState;

    /// <summary>
    /// Waits two frames before closing, then runs and clears the pending step callback.
    /// </summary>
    private IEnumerator TimeoutClose() {
        yield return null;
        yield return null;
        Close(true);
        OnNext.Execute();
        OnNext = null;
        CloseRoutine = null;
    }
    private IEnumerator JustShownRoutine() {
        justShown = true;
        yield return null;
        justShown = false;
    }

    /// <summary>
    /// Only schedules the delayed close, once per request while open and active, and always returns
    /// false. Any closing happens later in TimeoutClose.
    /// </summary>
    protected override bool TryClose() {
        if (IsOpened && gameObject.activeSelf && CloseRoutine == null)
            CloseRoutine = StartCoroutine(TimeoutClose());
        return false;
    }

    private void CloseCancel() {
        if (CloseRoutine != null) {
            StopCoroutine(CloseRoutine);
            CloseRoutine = null;
        }
    }

    /// <summary>
    /// Next button handler: close, then drop the step callback and run it once, so a later close
    /// does not run it again and the callback that it sets for the next step stays.
    /// </summary>
    private void NextStep() {
        Close();
        Action next = OnNext;
        OnNext = null;
        next.Execute();
    }

    private Vector3 dialogPosition;
    private RectTransform dialogRect;
    private RectTransform parentRect;
    private Vector3 offset;
    private Vector2 startTailSize;

    protected override void Awake() {
        instance = this;
        Settings = WindowSettings.Popup;
        // The bubble's starting spot is captured here and restored in OnOpen when there is no
        // speaker.
        dialogPosition = dialogBubble.transform.localPosition;
        dialogRect = (RectTransform)dialogBubble.transform;
        parentRect = (RectTransform)dialogRect.parent;
        // The full tail size. AttachTailRoutine scales it by the computed alpha, and
        // AttachTail(null) restores it.
        startTailSize = tail.sizeDelta;

        nextButton.onClick.AddListener(NextStep);

    }

    public static Action<WindowBase> onTutorialOpen;
    public static Action<WindowBase> onTutorialClose;

    public override void OnOpen() {
        // A fresh open cancels a delayed close still waiting from TryClose.
        CloseCancel();
        onTutorialOpen.Execute(this);
        speakerMob = null;
        if (speakerMob == null || speakerMob.ViewGameObject == null) {
            mobParent.SetActive(true);
            place.SetActive(true);
            dialogBubble.transform.localPosition = dialogPosition;
            return;
        }
        mobParent.SetActive(false);
        place.SetActive(false);
        // The speaker's state is saved here. OnClose puts it back only when the player level is 3
        // or higher.
        prevState = speakerMob.CurrentEntityState;
        speakerMob.StateChange(EntityState.Working);
        Animator anim = speakerMob.ViewGameObject.GetComponentInChildren<Animator>();
        if (anim != null)
            anim.Play("Hello");
        GameCamera.instance.Follow(speakerMob.ViewObjectTransform);
        GameCamera.instance.Zoom(0f);
    }

    private void LateUpdate() {
        if (speakerMob == null)
            return;

        // Maps the speaker's world position plus offset to the screen through the main camera,
        // then into the bubble parent's local space through the HUD camera.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main, speakerMob.ViewObjectWorldPosition + offset);
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, pos, HUD.Camera, out pos);
        dialogRect.localPosition = pos;
    }

    public override void OnClose() {
        
        if (speakerMob != null) {
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.Default);
            if (Player.Current.level >= 3)
                speakerMob.StateChange(prevState);
        }
        // Drops the any-click subscription that Show may have added.
        GameCamera.OnClick -= OnClick;
        OnNext.Execute();
        OnNext = null;
        onTutorialClose.Execute(this);
    }

    private void OnClick(Transform _transform) {
        Close();
    }

    public static void Show(string _text, [CanBeNull] Action _onNext, TutorialPosition _position = TutorialPosition.TopLeft, bool _forceButton = false, UnityEngine.Object mob = null, bool _closeOnAnyClick = false) {
        UITutorialInterface dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
        dialog.text.text = _text;
        // The previous step's callback runs before it is replaced, so it is not lost. It is
        // cleared first, so a nested Show call from inside it finds nothing to run.
        Action pending = dialog.OnNext;
        dialog.OnNext = null;
        pending.Execute();
        dialog.OnNext = _onNext;
        // The Next button shows only when there is a callback to run.
        dialog.nextButton.gameObject.SetActive(_onNext != null);
        // Removing before adding keeps at most one subscription. Closing on any click is enabled
        // with no callback plus _forceButton, or with _closeOnAnyClick alone.
        GameCamera.OnClick -= dialog.OnClick;
        if (_onNext == null && _forceButton || _closeOnAnyClick)
            GameCamera.OnClick += dialog.OnClick;

        dialog.CloseCancel();
        if (!dialog.IsOpened)
            dialog.Open();
        dialog.SetPosition(_position);
        // Coroutines cannot start on an inactive object, so the one-frame guard is skipped then.
        if (dialog.gameObject.activeSelf)
            dialog.StartCoroutine(dialog.JustShownRoutine());

        Transform tailTarget = null;
        EntityBase entity = mob as EntityBase;
        if (entity != null) {
            entity.ViewObjectCreate();
            // The tail is used only when the entity has a view object and no open window lacks
            // both the Layer3 and Layer4 flags. Otherwise the entity data prefab is shown in the
            // panel instead.
            if (entity.ViewObject != null && !GUIElement<WindowBase>.Opened.Contains(t => !(t.Settings.HasFlag(WindowSettings.Layer3) || t.Settings.HasFlag(WindowSettings.Layer4))))
                tailTarget = entity.ViewObjectTransform;
            else
                mob = entity.EntityData.prefab;
        }

        // A tail is attached only when a target was found. A null mob, a GameObject or an entity
        // without a usable view shows the portrait panel instead.
        if (mob == null || mob is GameObject || tailTarget == null) {
            dialog.AttachTail(null);
            dialog.mobPanel.SetActive(true);
            dialog.ShowMob(mob as GameObject);

        } else {
            dialog.mobPanel.SetActive(false);
            dialog.HideMobsPrefabs();
            dialog.AttachTail(tailTarget);
        }
    }

    public TutorialPosition Position {
        get { return position; }
        set { SetPosition(value); }
    }

    /// <summary>
    /// Returns early for the current value, so calling it again with the same position leaves the
    /// layout as it is.
    /// </summary>
    private void SetPosition(TutorialPosition _position) {
        if (position == _position)
            return;

        // Top and Bottom count as left. Example: BottomRight gives top false and left false, so
        // the anchor is (1,0) and the x scale is -1, mirroring the panel. OverHead lays out the
        // same as BottomRight.
        bool top = _position == TutorialPosition.TopLeft || _position == TutorialPosition.TopRight || _position == TutorialPosition.Top,
             left = _position == TutorialPosition.TopLeft || _position == TutorialPosition.BottomLeft || _position == TutorialPosition.Top || _position == TutorialPosition.Bottom;
        mainPanel.anchorMin = new Vector2(left ? 0f : 1f, top ? 1f : 0f);
        mainPanel.anchorMax = mainPanel.anchorMin;
        text.rectTransform.localScale = left ? Vector3.one : new Vector3(-1f, 1f, 1f);
        mainPanel.localScale = text.rectTransform.localScale;
        nextButton.transform.localScale = mainPanel.localScale;
        // Example: pivot.y 0.5 and height 200 give -100 for top positions and 100 otherwise.
        // Either way the panel's edge sits on its anchored screen edge.
        mainPanel.anchoredPosition = new Vector2(0f, (top ? mainPanel.pivot.y - 1f : mainPanel.pivot.y) * mainPanel.rect.height);
        position = _position;
    }

    private void AttachTail(Transform _target) {
        // Stops any running tail coroutine before re-aiming or resetting the tail.
        Extensions.StopCoroutine(this, ref tailRoutine);
        if (_target == null) {
            RectTransform tailParent = (RectTransform)tail.parent;
            // With no target, the tail lines up horizontally with the placeholder and returns to
            // its full size.
            Vector3 tailPos = tailParent.InverseTransformPoint(place.transform.position);
            tail.localPosition = new Vector3(tailPos.x, tail.localPosition.y, 0f);
            tail.sizeDelta = startTailSize;
            return;
        }
        tailRoutine = StartCoroutine(AttachTailRoutine(_target));
    }

    private IEnumerator AttachTailRoutine(Transform _target) {

        RectTransform tailParent = (RectTransform)tail.parent;
        float tailW = tailParent.rect.width, tailHW = tailW *0.5f, tailHH = Screen.height * 0.5f;
        RectTransform panelParent = (RectTransform)mainPanel.parent;

        // The first pass uses a large delta, so every Lerp factor clamps to 1 and the tail snaps
        // into place. Later frames use Time.deltaTime, giving smoothing factors of 10·dt and
        // 25·dt.
        float delta = 1000f;

        while (_target != null) {
            Vector3 pos = GameCamera.instance.camera.WorldToScreenPoint(_target.position);
            Vector3 tPos = HUD.Camera.ScreenToWorldPoint(pos);
            // For Top and Bottom, the panel also slides sideways toward the target, clamped so it
            // stays within its parent's width.
            if (position == UITutorialInterface.TutorialPosition.Top || position == UITutorialInterface.TutorialPosition.Bottom) {
                Vector3 pUIPos = tailParent.InverseTransformPoint(tPos);
                mainPanel.anchoredPosition = Vector3.Lerp(mainPanel.anchoredPosition, new Vector3(Mathf.Clamp(pUIPos.x, 0f, panelParent.rect.width - mainPanel.rect.width), mainPanel.anchoredPosition.y, 0f), 10f * delta);
            }
            Vector3 tUIPos = tailParent.InverseTransformPoint(tPos);
            // Scale is 1.5 when tUIPos.x equals half the width and 0.5 when it is 0 or the full
            // width. Alpha is 2 at mid-screen height and 1 at the bottom or top edge. Their
            // product is clamped to 0..1, and anything below 0.5 becomes 0, shrinking the tail
            // away.
            float scale = 1.5f - Mathf.Abs(tUIPos.x / tailHW - 1f);
            float alpha = 2f - Mathf.Abs(pos.y / tailHH - 1f);
            alpha = Mathf.Clamp(scale * alpha, 0f, 1f);
            if (alpha < 0.5f)
                alpha = 0f;

            tail.localPosition = Vector3.Lerp(tail.localPosition, new Vector3(Mathf.Clamp(tUIPos.x, 0f, tailW), tail.localPosition.y, 0f), 25f * delta);
            tail.sizeDelta = Vector3.Lerp(tail.sizeDelta, startTailSize * alpha, 10f * delta);

            yield return null;
            delta = Time.deltaTime;
        }
        // Once the target is destroyed, the loop ends and the tail is hidden one frame later.
        yield return null;
        tail.gameObject.SetActive(false);
    }

    /// <summary>
    /// A weak hide is ignored during the frame right after Show.
    /// </summary>
    public static void Hide(bool _weak = false) {
        UITutorialInterface dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
        if (dialog.IsOpened && (!_weak || !dialog.justShown))
            dialog.Close();
    }

    public static bool IsOpen() {
        UITutorialInterface dialog = GUIManager.Instance.GetWindow<UITutorialInterface>();
        // Counts as open while active and not in the middle of closing.
        return dialog.gameObject.activeSelf && !dialog.isClosing;
    }

    public void ShowMob(GameObject entityCustomer) {
        ShowMobsPrefab(entityCustomer);
    }

    private void HideMobsPrefabs() {
        foreach (var go in allMobs) {
            go.SetActive(false);
        }
    }
    private void SetMob(GameObject mob) {
        defaultMob = mob;
        // Offset defaults to one unit up. When the mob has a child collider, it becomes that
        // collider's bounds minimum.
        offset = Vector3.up;
        Collider col = mob.GetComponentInChildren<Collider>();
        if (col == null)
            return;
        offset = col.bounds.min;
    }

    /// <summary>
    /// Reuses an earlier instance by matching names, since SetMobsPrefab names each copy after its
    /// prefab.
    /// </summary>
    private void ShowMobsPrefab(GameObject prefab) {
        HideMobsPrefabs();
        if (prefab == null)
            return;
        foreach (var go in allMobs) {
            if (prefab.name == go.name) {

                go.gameObject.SetActive(true);
                UnitAppearance.StartAnimationLoop(go.GetComponent<UnitAppearance>(), this, ref animationRoutine);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    /// <summary>
    /// Spawns a portrait copy with gameplay components, the box collider and avoidance disabled.
    /// The copy is moved to layer 5, Unity's UI layer, and its sprites are put on the Overlay
    /// sorting layer so it draws in the panel.
    /// </summary>
    private void SetMobsPrefab(GameObject prefab) {
        GameObject go = Instantiate(prefab);
        go.name = prefab.name;
        allMobs.Add(go);
        UnitAppearance app = go.GetComponent<UnitAppearance>();
        if (app != null)
            app.enabled = false;

        Billboard bill = go.GetComponent<Billboard>();
        if (bill != null)
            bill.enabled = false;

        YardUnit yUnit = go.GetComponent<YardUnit>();
        if (yUnit != null)
            yUnit.enabled = false;

        BoxCollider box = go.GetComponent<BoxCollider>();
        if (box != null)
            box.enabled = false;

        ClickerObject click = go.GetComponent<ClickerObject>();
        if (click != null)
            click.enabled = false;

        RVOController controller = go.GetComponent<RVOController>();
        if (controller != null)
            controller.enabled = false;

        go.gameObject.layer = 5;
        go.transform.SetParent(mobParent.transform);
        int layerId = SortingLayer.NameToID("Overlay");
        Transform[] childTransforms = go.GetComponentsInChildren<Transform>(true);
        go.layer = 5;
        foreach (Transform child in childTransforms) {
            child.gameObject.layer = 5;
            SpriteRenderer spriteRender = child.GetComponent<SpriteRenderer>();
            if (spriteRender != null)
                spriteRender.sortingLayerID = layerId;
        }

        go.SetActive(false);

        go.transform.SetParent(mobParent.transform);
        go.transform.localPosition = Vector3.zero;
        // The portrait is mirrored on x and placed at the mob parent's origin.
        go.transform.localScale = new Vector3(-1f, 1f, 1f);
        go.transform.rotation = new Quaternion(0f, 0f, 0f, 0f);
        go.SetActive(true);
        allMobs.Add(go);
        UnitAppearance.StartAnimationLoop(go.GetComponent<UnitAppearance>(), this, ref animationRoutine);
    }
}
