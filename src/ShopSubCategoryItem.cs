/*
 * Holds the serialized shop layout, categories made of subcategories of entity ids, and a control
 * with next and previous buttons that forwards clicks to callbacks given to Init.
 */
using System;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class ShopSubCategory
{
    public string name;
    public Sprite icon;
    /// <summary>
    /// Entity ids looked up in EntityDatabase.
    /// </summary>
    [Id(typeof(EntityDatabase))] public int[] entetys;
}

[Serializable]
public class ShopCategory
{
    [HideInInspector] public string name;
    public Sprite icon;
    public EntityCategory[] Category;
    public ShopSubCategory[] SubCategories;
}

public class ShopSubCategoryItem : MonoBehaviour
{
    [SerializeField] private Button next, prev;
    [SerializeField] private Image image;
    [SerializeField] private Image mask;

    Action onClickNext;
    Action onClickPrev;

    public Button Next
    {
        get { return this.next; }
    }

    public Button Prev
    {
        get { return this.prev; }
    }

    /// <summary>
    /// Listeners are added on each enable and all removed on each disable, which also drops any
    /// listener other code attached through Next or Prev.
    /// </summary>
    void OnEnable()
    {
        next.onClick.AddListener(OnClickNext);
        prev.onClick.AddListener(OnClickPrev);
    }

    void OnDisable()
    {
        next.onClick.RemoveAllListeners();
        prev.onClick.RemoveAllListeners();
    }

    public void Init(Sprite Icon, Action nextClick, Action prevClick)
    {
        this.image.sprite = Icon;
        this.onClickNext = nextClick;
        this.onClickPrev = prevClick;
    }

    /// <summary>
    /// True activates both this control and its mask, false deactivates both.
    /// </summary>
    public void ElementsActive(bool hide)
    {
        gameObject.SetActive(hide);
        mask.gameObject.SetActive(hide);
    }

    private void OnClickPrev()
    {
        if (onClickPrev != null)
        {
            onClickPrev.Invoke();
        }
    }

    private void OnClickNext()
    {
        if (onClickNext != null)
        {
            onClickNext.Invoke();
        }
    }
}
