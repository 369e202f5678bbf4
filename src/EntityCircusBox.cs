/*
 * One crate on the circus view, bound to a single order. Init sets the animator's visibility and
 * loaded flags and, while the order is open, shows a bubble with the order's first required item;
 * Deinit unbinds the crate and hides it. Tapping an open crate hands the order in through the
 * circus, which may open the purchase flow when items are short.
 */
using Mimenia.SDK.Quests;
using UnityEngine;
using UnityEngine.EventSystems;

public class EntityCircusBox : MonoBehaviour, IEventSystemHandler, IClickable
{
    public QuestInfo Quest { get; private set; }

    [SerializeField] private BoatBubble bubble;
    [SerializeField] private Animator anim;
    [SerializeField] private EntityCircusView Owner;

    public void Init(QuestInfo _info)
    {
        Quest = _info;
        anim.SetBool("IsVisible", !Owner.Owner.IsAllComplete);
        anim.SetBool("IsLoaded", _info.state == QuestState.Complete);
        gameObject.SetActive(true);
        if (_info.state != QuestState.Complete)
            bubble.Init(_info.tasks[0].Item);
        else
            bubble.Active = false;
    }

    public void Deinit()
    {
        Quest = null;
        gameObject.SetActive(false);
        anim.SetBool("IsVisible", false);
    }

    public void SetVisible(bool _isVisible)
    {
        if (gameObject.activeSelf)
            anim.SetBool("IsVisible", _isVisible);
    }

    public void OnTap()
    {
        if(Quest.state != QuestState.Complete)
            Owner.Owner.CompleteTask(Quest);
    }
}
