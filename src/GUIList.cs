/*
 * Keeps a growing pool of GUIItem clones of one prefab under this transform. Entries are never
 * destroyed: RefreshList, Clear and GetItem reuse existing ones, deinitialize and hide surplus
 * entries, and instantiate new ones only when too few exist. The enumerator yields entries that
 * are visible or still initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIList : MonoBehaviour, IEnumerable<GUIItem>
{
    [SerializeField]
    private Transform prefab;
    public Transform grid;
    public List<GUIItem> entries = new List<GUIItem>();

    static Predicate<GUIItem> cya;

    public GUIItem this[int index]
    {
        get
        {
            return entries[index];
        }
    }

    public int count
    {
        get
        {
            return entries.Count;
        }
    }

    void Awake()
    {
        // The template is hidden so it never shows in the list; clones inherit the inactive state,
        // which is why AddItemObject sets the active state explicitly.
        prefab.gameObject.SetActive(false);
    }

    /// <summary>
    ///  Refresh List of a menu's items based on a amount-input. If there are less gameobjects available than the amount, new ones are generatd, otherwise the objects are recycled via ActivateAvailableObjects
    /// </summary>
    public void RefreshList(int amount)
    {
        // For amount 5 with 3 entries, all 3 are shown and 2 are created; for amount 2, entries 0
        // and 1 are shown and entry 2 is deinitialized and hidden.
        ActivateAvailableObjects(amount);
        if (entries.Count < amount)
        {
            for (int i = amount - entries.Count; 0 < i; i--)
            {
                AddItemObject();
            }
        }
    }

    /// <summary>
    ///  Hides extra gameObj or shows missing gameObj of the Menu
    /// </summary>
    private void ActivateAvailableObjects(int amount)
    {
        // The amount is clamped so the first loop never runs past the list; null entries are
        // tolerated only in the hiding loop.
        if (entries.Count < amount)
        {
            amount = entries.Count;
        }
        for (int i = 0; i < amount; i++)
        {
            entries[i].gameObject.SetActive(true);
        }
        for (int k = amount; k < entries.Count; k++)
        {
            GUIItem item = entries[k];
            if (item != null)
            {
                item.Deinit();
                item.gameObject.SetActive(false);
            }
        }
    }

    private GUIItem AddItemObject(bool gameObjActive = true)
    {
        Transform btnObj = Instantiate(prefab);
        // Clones are parented to this transform, not to grid.
        btnObj.SetParent(transform);
        btnObj.localScale = Vector3.one;
        btnObj.localPosition = Vector3.zero;
        GUIItem item = btnObj.gameObject.GetComponent<GUIItem>();
        item.index = entries.Count;
        item.gameObject.SetActive(gameObjActive);
        entries.Add(item);
        return item;
    }

    public GUIItem GetItem(Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true)
    {
        // Without a predicate, the first hidden entry is reused. A found entry is moved to the
        // last sibling position and shown; if nothing matches, a new entry is created, or null is
        // returned when _createIfNotExists is false.
        GUIItem item = _customCondition == null ? 
            entries.Find(e => !e.gameObject.activeSelf) : 
            entries.Find(_customCondition);

        if(item == null)
        {
            if(_createIfNotExists) item = AddItemObject();
        }
        else
        {
            item.transform.SetSiblingIndex(item.transform.parent.childCount - 1);
            item.gameObject.SetActive(true);
        }

        return item;
    }

    public T GetItem<T>(Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true) where T : GUIItem
    {
        // A direct cast, so an entry of another GUIItem type throws InvalidCastException.
        return (T) GetItem(_customCondition, _createIfNotExists);
    }

    public GUIItem getHiddenElement(int pNo, bool gameObjActive = true)
    {
        GUIItem item = entries[pNo];
        item.gameObject.SetActive(gameObjActive);
        return item;
    }

    public GUIItem getElement(int pNo, bool gameObjActive = true)
    {
        // An index beyond the list appends a single entry at the end: with 3 entries, index 5
        // returns a new item whose index is 3.
        if (entries.Count > pNo)
            return getHiddenElement(pNo, gameObjActive);
        else return AddItemObject(gameObjActive);
    }

    public T GetItem<T>(int _index, bool _gameObjActive = true) where T : GUIItem
    {
        return (T) getElement(_index, _gameObjActive);
    }

    public void Clear(int amount = 0)
    {
        if(amount > 0 & entries.Count <= 0) amount = 0;

        ActivateAvailableObjects(amount);
    }

    public IEnumerator<GUIItem> GetEnumerator()
    {
        if (entries.Count == 0) yield break;

        for (int i = 0; i < entries.Count; i++)
        {
            if (entries[i].gameObject.activeSelf || entries[i].IsInitialized) yield return entries[i];
        }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
