/*
 * One order slot with a count label, icon and list image, plus two tweens: top alpha and
 * check-mark scale. Set chooses between a hidden, completed, done or open look. Done stays in
 * effect through later Set calls while opened is false. A click sends the item's index and the
 * item itself to the callback given to Set.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPortOrderItem : GUIItem
{
    [SerializeField] Button button;
    [SerializeField] Text label;
    [SerializeField] Image icon;
    [SerializeField] Image box;
    [SerializeField] Image top;
    [SerializeField] Image list;
    [SerializeField] TweenAlpha topAlphaTweener;
    [SerializeField] TweenScale checkMarkScaleTweener;

    System.Action<int, UIPortOrderItem> onClick;

    public bool done;

    private void Awake()
    {
        // The stored callback is checked for null because Set can leave it null.
        button.onClick.AddListener(() => { if(onClick != null) onClick(index, this); });

        checkMarkScaleTweener.duration = 0.2f;
        checkMarkScaleTweener.method = UITweener.Method.BounceIn;

        topAlphaTweener.duration = 0.2f;
    }

    public void Set(bool active, bool opened = false, bool highlighted = false, Sprite icon = null, int amount = 1, System.Action<int, UIPortOrderItem> onClick = null)
    {
        if (!active)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        label.text = amount.ToString();

        // Opened items play the check mark forward and the top fade in reverse.
        if(opened)
        {
            Complete();
        }
        else
        {
            // An item already marked done keeps its done look and returns early, so its sprite and
            // click callback are not replaced.
            if(done)
            {
                Done();
                return;
            }

            done = false;

            label.enabled = true;
            list.enabled = true;
            this.icon.enabled = true;

            topAlphaTweener.PlayReverse();
            checkMarkScaleTweener.PlayReverse();
        }

        this.icon.sprite = icon;
        this.onClick = onClick;
    }

    public void Complete()
    {
        label.enabled = true;
        list.enabled = true;
        icon.enabled = true;

        topAlphaTweener.PlayReverse();
        checkMarkScaleTweener.PlayForward();
    }

    public void Done()
    {
        done = true;

        // The top image fades in, the check mark shrinks, and the label, list and icon are hidden.
        topAlphaTweener.PlayForward();
        checkMarkScaleTweener.PlayReverse();

        label.enabled = false;
        list.enabled = false;
        icon.enabled = false;
    }

    public void Highlight()
    {
    }
}
