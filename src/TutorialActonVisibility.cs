/*
 * Creates or destroys the view objects of the owner's targets. With Forced, hidden entities are
 * recorded per root controller in a static map and get a Block handler that returns false, which
 * stops view creation. A forced show removes the entity from this root's list and refreshes the
 * handler. When the root stops, ClearOnEnd drops its list, refreshes blocking and recreates those
 * views.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Включает или выключает приведение структуры или юнита к GameObject.
/// </summary>
public class TutorialActonVisibility : TutorialAction
{
    public const string Name = "Entities/SetVisible";

    public bool IsVisible;
    [Tooltip("Если истина - пересоздать View-объект будет невозможно без разблокирования этой же функцией")]
    public bool Forced;

    /// <summary>
    /// Static and shared by all instances, so an entity stays blocked while any root's list still
    /// holds it.
    /// </summary>
    private static Dictionary<ITutorialStageController, List<EntityBase>> users = 
        new Dictionary<ITutorialStageController, List<EntityBase>>();

    protected override void Begin()
    {
        // Removing before adding keeps a single subscription per root even when Begin runs again.
        Root.OnStopEvent -= ClearOnEnd;
        Root.OnStopEvent += ClearOnEnd;
        List<EntityBase> list = users.GetOrNew(Root);

        foreach (EntityBase target in Owner.Targets)
        {
            if (IsVisible)
            {
                if (Forced)
                {
                    list.Remove(target);
                    if (list.Count == 0)
                    {
                        // The root leaves the map once its list is empty.
                        users.Remove(Root);
                    }
                    RefreshBlocked(target);
                }
                target.ViewObjectCreate();
            }
            else
            {
                if (Forced)
                {
                    // AddOnce keeps each entity at most once in the list.
                    list.AddOnce(target);
                    RefreshBlocked(target);
                }
                target.ViewObjectDestroy();
            }
        }
        
        Complete();
    }

    private static void RefreshBlocked(EntityBase _entityBase)
    {
        // Unsubscribe first, then resubscribe only if some list still holds the entity, so Block
        // is attached at most once.
        _entityBase.OnThisVisibilityConfirm -= Block;
        foreach (KeyValuePair<ITutorialStageController, List<EntityBase>> pair in users)
        {
            if (pair.Value.Contains(_entityBase))
            {
                _entityBase.OnThisVisibilityConfirm += Block;
                return;
            }
        }
    }

    private static bool Block(EntityBase _entityBase)
    {
        return false;
    }

    private static void ClearOnEnd(ITutorialStageController _tutorialStageController)
    {
        _tutorialStageController.OnStopEvent -= ClearOnEnd;
        List<EntityBase> list;
        if (!users.TryGetValue(_tutorialStageController, out list))
        {
            return;
        }
        users.Remove(_tutorialStageController);
        foreach (EntityBase entityBase in list)
        {
            RefreshBlocked(entityBase);
            entityBase.ViewObjectCreate();
        }
    }
}
