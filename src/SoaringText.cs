/*
 * Floating hint text shown with a level-requirement message or any string; after delay seconds or
 * at the camera's next pre-click it plays a color and scale tween and hides itself when the scale
 * tween finishes. Hide also runs whenever a GUI window opens, and it raises hideMessage first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SoaringText : MonoBehaviour
{
    public delegate void HideMessage();

    public event HideMessage hideMessage;
    [SerializeField] private Text text;
    [SerializeField] private TweenColor colorTweener;
    [SerializeField] private TweenScale scaleTweener;
    private float duration = 1.0f;
    public float delay = 0.0f;
    const string needLevelKey = "Level_needed";
    private int prevLvl = 0;
    public static SoaringText instance;

    /// <summary>
    /// Does nothing while the text is already showing. The handler is removed before being added so
    /// only one preClick subscription exists.
    /// </summary>
    public void Init(int level, float duration = 1.0f)
    {
        if (!text.gameObject.activeSelf)
        {
            GameCamera.instance.preClick -= new GameCamera.EventHandler(AnimStart);
            GameCamera.instance.preClick += new GameCamera.EventHandler(AnimStart);
            text.gameObject.SetActive(true);
            text.gameObject.transform.localScale = Vector3.one;
            text.color = Color.white;
            // The level fills the first format placeholder of the localized Level_needed string.
            text.text = string.Format(Language.Get(needLevelKey), level);
            this.duration = duration;

            StopCoroutine(WaitStart());
            StartCoroutine(WaitStart());
        }
    }

    /// <summary>
    /// Same as the level overload, but the text is given directly and duration keeps its last
    /// value.
    /// </summary>
    public void Init(string pText)
    {
        if (!text.gameObject.activeSelf)
        {
            GameCamera.instance.preClick -= new GameCamera.EventHandler(AnimStart);
            GameCamera.instance.preClick += new GameCamera.EventHandler(AnimStart);
            text.gameObject.SetActive(true);
            text.gameObject.transform.localScale = Vector3.one;
            text.color = Color.white;
            text.text = pText;

            StopCoroutine(WaitStart());
            StartCoroutine(WaitStart());
        }
    }

    public void UpdateText(string pText)
    {
        text.text = pText;
    }

    public bool IsActive()
    {
        return text.gameObject.activeSelf;
    }

    /// <summary>
    /// Subscribers to hideMessage are told before the text is deactivated and both tweens are
    /// disabled.
    /// </summary>
    public void Hide()
    {
        if (hideMessage != null)
        {
            hideMessage();
        }

        text.gameObject.SetActive(false);
        scaleTweener.enabled = false;
        colorTweener.enabled = false;

        StopCoroutine(WaitStart());
    }

    /// <summary>
    /// While enabled, opening any GUI window hides the text.
    /// </summary>
    private void OnEnable()
    {
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GuiManagerOnOnWindowOpened;
    }

    private void OnDisable()
    {
        Mimenia.SDK.GUI.GUIManager.OnWindowOpened -= GuiManagerOnOnWindowOpened;
    }

    private void GuiManagerOnOnWindowOpened(Mimenia.SDK.GUI.WindowBase windowBase)
    {
        Hide();
    }

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Hide becomes the scale tween's only finish callback, and both tweens restart from the
    /// beginning with the same duration. Unsubscribing here keeps a later click from restarting the
    /// animation.
    /// </summary>
    private void AnimStart()
    {
        scaleTweener.onFinished = new List<EventDelegate>
        {
            new EventDelegate(new EventDelegate.Callback(Hide))
        };

        colorTweener.duration = duration;
        scaleTweener.duration = duration;

        scaleTweener.ResetToBeginning();
        colorTweener.ResetToBeginning();

        colorTweener.PlayForward();
        scaleTweener.PlayForward();

        GameCamera.instance.preClick -= new GameCamera.EventHandler(AnimStart);
    }

    private System.Collections.IEnumerator WaitStart()
    {
        yield return new WaitForSeconds(delay);
        AnimStart();
    }

}
