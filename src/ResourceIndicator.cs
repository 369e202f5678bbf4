using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A count on the HUD that the item particles fly to. It shows the player's count of its item, and
/// moves the shown number to a target value in steps, one per ValueTweenProgress.
/// </summary>
public class ResourceIndicator : MonoBehaviour
{
    /// <summary>
    /// Where the particles fly to.
    /// </summary>
    public Transform target;

    [SerializeField] private Text countText;
    [SerializeField, Id(typeof(ItemDatabase))] private int itemId;
    [SerializeField] private Animator animator;

    private int shownValue;
    private int targetValue;
    private int steps;

    /// <summary>
    /// The count shows the home player's as it is loaded, at the start, and at once for a change
    /// that flies to no indicator. An indicator outside the HUD (the main screen's) shows the
    /// count as the items land on the HUD's.
    /// </summary>
    void Start()
    {
        Player.OnLoaded += OnLoaded;
        PlayerItems.OnCountShown += OnCountShown;
        if (GetComponentInParent<HUD>() == null)
            HUD.OnAnimationEnd += OnCountShown;
        Refresh();
    }

    protected virtual void OnDestroy()
    {
        Player.OnLoaded -= OnLoaded;
        PlayerItems.OnCountShown -= OnCountShown;
        HUD.OnAnimationEnd -= OnCountShown;
    }

    void OnCountShown(int _id)
    {
        if (Shows(_id))
            Refresh();
    }

    protected virtual bool Shows(int _id)
    {
        return _id == itemId;
    }

    void OnLoaded(Player _player, bool _isFirstLoad)
    {
        if (_player.IsCurrent())
            Refresh();
    }

    protected void Refresh()
    {
        shownValue = targetValue = CurrentValue();
        steps = 0;
        Show(shownValue);
    }

    protected virtual int CurrentValue()
    {
        return Player.Current.Items.ItemCount(itemId);
    }

    protected virtual void Show(int _value)
    {
        countText.text = _value.ToString();
    }

    /// <summary>
    /// The shown number reaches the value after that many calls of ValueTweenProgress.
    /// </summary>
    public virtual void SetTargetValue(int _value, int _steps = 1)
    {
        targetValue = _value;
        steps = Mathf.Max(1, _steps);
    }

    public void ValueTweenProgress()
    {
        if (steps <= 0)
            return;
        shownValue += (targetValue - shownValue) / steps;
        steps--;
        Show(shownValue);
    }

    public void Pulse()
    {
        TweenScaleMulti.Begin(target.gameObject, 0.2f, Vector3.one, Vector3.one, Vector3.one * 1.15f, Vector3.one);
    }

    public void FinalPulse()
    {
        TweenScaleMulti.Begin(target.gameObject, 0.3f, Vector3.one, Vector3.one, Vector3.one * 1.3f, Vector3.one);
    }

    /// <summary>
    /// While particles fly to it the indicator's animator plays its active state.
    /// </summary>
    public void AnimationStart()
    {
        animator.SetBool("Active", true);
    }

    public void AnimationEnd()
    {
        animator.SetBool("Active", false);
    }
}
