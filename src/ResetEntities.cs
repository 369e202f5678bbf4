/*
 * Whenever a player finishes loading, moves default entities of the configured categories and
 * entity types back to their default positions. Entities without defaults are left where they are.
 */
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.Entities;

public class ResetEntities : MonoBehaviour
{
    public EntityCategory[] Categories;
    public EntityData[] Entities;

    private void Awake()
    {
        // Subscribed for this component's lifetime and removed in OnDestroy.
        Player.OnLoaded += ResetPos;
    }

    private void OnDestroy()
    {
        Player.OnLoaded -= ResetPos;
    }

    private void ResetPos(Player _player, bool _b)
    {
        foreach (EntityCategory cat in Categories)
        {
            foreach (EntityBase ent in _player.Entities.GetEntities(cat))
            {
                ResetEnt(ent);
            }
        }

        foreach (EntityData data in Entities)
        {
            foreach (EntityBase ent in _player.Entities.GetEntities(data))
            {
                ResetEnt(ent);
            }
        }
    }

    /// <summary>
    /// Only entities marked default that carry Defaults data are moved; every other entity keeps
    /// its position.
    /// </summary>
    private void ResetEnt(EntityBase _ent)
    {
        if (!_ent.IsDefault || _ent.Defaults == null)
        {
            return;
        }

        _ent.ViewObjectPosition = _ent.Defaults.Position;
    }
}
