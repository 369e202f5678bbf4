/*
 * Shows an EntitySnowman by playing a build animation during upgrades and an idle one otherwise,
 * and by showing sprite overlays for each item the snowman has acquired. Init stores the owner and
 * reuses OnEnable to hook its state and item events, so the view follows the entity whenever the
 * object is enabled, and OnDisable drops those hooks.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

public class EntitySnowmanView : MonoBehaviour, IEntityView
{
    [NonSerialized] public EntitySnowman Owner;
    public Animator Anim;
    private bool renderersDisabled;
    public StringHashed Idle = "stay";
    public StringHashed Build = "birth_1";


    /// <summary>
    /// Each entry links one item ID to the renderers and sprites that are shown once
    /// Owner.ItemsAcquired contains that ID.
    /// </summary>
    [SerializeField] private ItemModifier[] mods = new ItemModifier[0];

    [Serializable]
    private class ItemModifier
    {
        [Id(typeof(ItemDatabase))] public int ItemID;

        public SpriteLink[] Links = new SpriteLink[0];

        [Serializable]
        public class SpriteLink
        {
            public SpriteRenderer Renderer;
            public Sprite Sprite;
        }
    }

    private void Reset()
    {
        // Unity calls Reset in the editor when the component is added or reset, so the Animator is
        // searched among the children, inactive ones included.
        Anim = GetComponentInChildren<Animator>(true);
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        Owner = _base as EntitySnowman;
        OnEnable();
    }

    private void OnEnable()
    {
        if (Owner == null) return;

        // Unhooking first keeps the handlers from being added twice when both Init and Unity's own
        // OnEnable run.
        OnDisable();
        Owner.OnStateChangedEvent += StateChanged;
        Owner.OnItemAcquired += Sold;
        StateChanged(Owner, Owner.CurrentEntityState);
    }

    private void OnDisable()
    {
        if (Owner == null) return;

        Owner.OnStateChangedEvent -= StateChanged;
        Owner.OnItemAcquired -= Sold;
    }

    private void Sold(Item[] _items)
    {
        // Puffs at the renderers of each modifier whose item is already acquired, then rebuilds
        // the overlays.
        for (var i = 0; i < mods.Length; i++)
        {
            var mod = mods[i];
            if (!Owner.ItemsAcquired.Contains(mod.ItemID)) continue;
            foreach (var link in mod.Links)
                ClickerObjectBase.PlayPuff(link.Renderer.transform.position);
        }

        UpdateView();
    }

    public void UpdateView()
    {
        // Hides every overlay, then shows and assigns sprites only for acquired items. The flag
        // lets the next non-upgrade state turn the linked renderers back on, once.
        renderersDisabled = true;
        for (var i = 0; i < mods.Length; i++)
            foreach (var link in mods[i].Links)
                link.Renderer.enabled = false;
        for (var i = 0; i < mods.Length; i++)
        {
            var mod = mods[i];
            if (Owner.ItemsAcquired.Contains(mod.ItemID))
                foreach (var link in mod.Links)
                {
                    link.Renderer.enabled = true;
                    link.Renderer.sprite = link.Sprite;
                }
        }
    }


    private void StateChanged(EntityBase _entityBase, EntityState _entityState)
    {
        switch (_entityState)
        {
            case EntityState.UPGRADE:
                Anim.Play(Build.Hash);
                UpdateView();
                break;
            default:
                if (renderersDisabled)
                {
                    for (var i = 0; i < mods.Length; i++)
                        foreach (var link in mods[i].Links)
                            link.Renderer.enabled = true;
                    renderersDisabled = false;
                }

                Anim.Play(Idle.Hash);
                break;
        }
    }
}
