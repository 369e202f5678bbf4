using System;
using Mimenia.SDK.Entities;
using UnityEngine;

public class ClearableObject : MonoBehaviour, IEntityView
{
    [NonSerialized] public EntityBase Owner;
    public ClearableObjectItem[] Items = new ClearableObjectItem[0];
    [Range(0f, 1f)] public float ClearThreshold = 0.9f;
    public float Progress => (float) clearedItems / Items.Length;

    private int clearedItems;

    public event Action<bool> OnClearEnd;

    public virtual void ClearingBegin()
    {
        clearedItems = 0;
        for (int i = Items.Length-1; i >=0 ; i--)
        {
            Items[i].OnStateChanged += OnStateChanged;
            Items[i].Collider.enabled = true;
            Items[i].Life = 1;
        }
    }

    public virtual bool ClearingEnd()
    {
        bool result = Progress >= ClearThreshold;
        clearedItems = 0;
        for (int i = Items.Length-1; i >=0 ; i--)
        {
            ClearableObjectItem item = Items[i];
            item.OnStateChanged -= OnStateChanged;
            item.Collider.enabled = false;
            item.State = result ? ClearableObjectItem.ClearState.Cleared : ClearableObjectItem.ClearState.Uncleared;
            Items[i].Life = result ? 0 : 1;
        }

        OnClearEnd?.Execute(result);
        return result;
    }

    private void Awake()
    {
        for (int i = Items.Length-1; i >= 0; i--)
            Items[i].Owner = this;
    }

    private void OnStateChanged(ClearableObjectItem _item, ClearableObjectItem.ClearState _previousState, ClearableObjectItem.ClearState _clearState)
    {
        bool wasCleared = _previousState >= ClearableObjectItem.ClearState.Cleared;
        bool isCleared = _clearState >= ClearableObjectItem.ClearState.Cleared;
        if(wasCleared == isCleared)
            return;
        clearedItems += isCleared ? 1 : -1;
        _item.Collider.enabled = !isCleared;
        if (Progress >= 1)
            ClearingEnd();
#if UNITY_EDITOR
        else if (Progress < 0)
            Debug.LogErrorFormat("Wrong procent {0} cleared: {1}/{2}", Progress,
                clearedItems, Items.Length);
#endif
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        Owner = _base;
    }
}
