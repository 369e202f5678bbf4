/*
 * A map object that cannot be dragged and, on first selection, shows soaring text and reports the
 * click as handled; Serialize returns null for it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

public class EntityLocked : EntityBase
{
    protected override void Init()
    {
        base.Init();

        ComponentMapObjectData component = GetData<ComponentMapObjectData>();

        component.IsDraggable = false;

        component.OnSelectFirst += BlockIt;
    }

    private bool BlockIt(bool _b)
    {
        // Passes one past the number of experience levels, e.g. 30 levels gives 31.
        SoaringText.instance.Init(PlayerExperience.instance.levels.Length + 1, 1f);

        return true;
    }

    public override JsonObject Serialize()
    {
        return null;
    }
}
