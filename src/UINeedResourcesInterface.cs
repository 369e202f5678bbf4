/*
 * Item-request window that also shows a gem price and a rewarded video offer for one unit of the
 * first item. Set resets the accepted flag, stores the decline callback and wires OK to mark
 * acceptance, call onPayAccepted and close. A handler attached to onThisClosed in Awake calls the
 * decline callback whenever the window closes without acceptance. The grid cells are resized to
 * fit the item count.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UINeedResourcesInterface : UINeedItem
{
    [SerializeField] private Text priceText;
    [SerializeField] private GridLayoutGroup grid;
    [SerializeField] private UIDialogVideo videoButton;
    private bool _isAccepted;
    /// <summary>
    /// Placeholder width; Awake replaces it with the grid's measured width.
    /// </summary>
    private float gridWidth = 400f;
    /// <summary>
    /// Placeholder width; Awake replaces it with the grid's configured cell width.
    /// </summary>
    private float defaultWidth = 110f;

    private Payment.EventHandler _onPayDeclined;
    
    protected override void Awake()
    {
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
        // Captured once, so later layout changes to the grid are not seen by SetCellSize.
        gridWidth = grid.GetComponent<RectTransform>().rect.width;
        defaultWidth = grid.cellSize.x;
        onThisClosed += OnThisClosedMethod;
    }

    void OnThisClosedMethod()
    {
        if(!_isAccepted && _onPayDeclined != null) _onPayDeclined();
    }

    public void Set(List<Item> items, int gems, Payment.EventHandler onPayAccepted, Payment.EventHandler onPayDeclined, StatisticTag pTag, GameObject pObj)
    {
        myObj = pObj;
        myTag = pTag;
        // _isAccepted was just reset, so a close caused by null items is treated as a decline if
        // the closed handler runs.
        _isAccepted = false;
        _onPayDeclined = onPayDeclined;
        if(items == null)
        {
            Close();
            return;
        }
        okButton.onClick.AddListener(() => {
            // Set before Close, so the closed handler does not also report a decline.
            _isAccepted = true;
            if (onPayAccepted != null)
                onPayAccepted();
            Close();
        });
        
        SetItems(items, pTag, pObj);
        SetCellSize(items.Count);
        priceText.text = gems.ToString();
    }

    private void SetCellSize(int count)
    {
        // Shrinks cells only above three items. For example, a width of 400 with 5 items gives
        // 80-wide, 100-high cells, while 3 items keep the default width.
        var wd = (count > 3) ? (gridWidth / count) : defaultWidth;
        var hg = wd + 20;
        grid.cellSize = new Vector2(wd, hg);
    }

    public override void OnOpen()
    {
        base.OnOpen();
    }

    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        myObj = pObj;
        myTag = pTag;
        int i = 0;
        itemsList.Clear();
        foreach (var it in items)
        {
            ((ItemPrefab) itemsList.getElement(i++)).Init(it);
        }

        // Copies the first item with its count set to 1 for the video reward, and no watched
        // callback is passed.
        var i1 = new Item(items.First(null))
        {
            Count = 1
        };
        videoButton.Init(this, i1, null);
    }
}
