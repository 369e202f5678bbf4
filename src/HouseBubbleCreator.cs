/*
 * Maintains bubbles over the current player's producers: drop bubbles when ready, idle indicators,
 * a smile for a fully charged moving producer, and a shine while bonus time is active. Handlers
 * react to the shared EntityProducer events. Idle changes are delayed one second by coroutines on
 * the bubble node, except for moving producers, which update at once. A bonus ending routes to the
 * idle path or rebuilds the drop bubbles.
 */
using Mimenia.SDK.Entities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public static class HouseBubbleCreator
{
    static void Init()
    {
        EntityProducer.OnReady += ShowBubble;
        EntityProducer.OnIdle += OnIdle;
        EntityProducer.OnCollect += OnStart;
        EntityProducer.OnStart += OnStart;
        // Only this class listens for the bonus ending.
        EntityProducer.OnBonusEnd += OnBonusEnd;
    }

    static void OnBonusEnd(EntityProducer _entityProducer)
    {
        // An idle producer goes through the idle path; any other producer has its bubbles cleared
        // and its drop bubbles rebuilt, without the shine once the bonus is no longer active.
        if (_entityProducer.IsIdle())
        {
            OnIdle(_entityProducer);
            return;
        }

        Bubbles.HideAll(_entityProducer.BubbleNode, false);
        ShowBubble(_entityProducer);
    }

    static void OnStart(EntityProducer _entityProducer)
    {
        if (!_entityProducer.Player.IsCurrent())
            return;

        if (!_entityProducer.jobs.GotDrop())
        {
            if (_entityProducer.ViewObject == null)
                return;

            Bubbles.StopNodeRoutines(_entityProducer.BubbleNode);

            var _movingProducer = _entityProducer as EntityMovingProducer;

            // The second argument is true for ordinary producers and false for moving ones.
            Bubbles.HideAll(_entityProducer.BubbleNode, _movingProducer == null);

            // A moving producer at full charges gets a smile that is hidden after 3 seconds.
            if (_movingProducer != null && _movingProducer.Charges == _movingProducer.ChargesMax)
            {
                var _group = Bubbles.ShowCustom(_entityProducer.BubbleNode, Bubbles.BSmile());
                Bubbles.Hide(_group, 3f);
            }
        }
    }

    static void OnIdle(EntityProducer _entityProducer)
    {
        if (_entityProducer.ViewObject == null || !_entityProducer.Player.IsCurrent())
            return;

        if (_entityProducer.jobs.GotJob() || _entityProducer.jobs.GotDrop())
            return;

        var _node = _entityProducer.BubbleNode.GetBubbleNodeMono();
        _node.StopAllCoroutines();

        // Moving producers switch at once; others wait one second, and the earlier
        // StopAllCoroutines cancels any pending switch.
        if (_entityProducer is EntityMovingProducer)
            ChangeBubble(_entityProducer);
        else
            _node.StartCoroutine(Timeout(ChangeBubble, _entityProducer));
    }

    static IEnumerator Timeout<T>(System.Action<T> _action, T _argument)
    {
        yield return new WaitForSeconds(1f);

        _action.Execute(_argument);
    }

    static void ChangeBubble(EntityProducer _entityProducer)
    {
        Bubbles.Hide(_entityProducer.BubbleNode, "ind", 0f);

        switch (_entityProducer.EntityData.Category)
        {
            // Houses and farms get no idle indicator, only the cleared "ind" slot.
            case EntityCategory.House:
            case EntityCategory.Farm:
                break;
            case EntityCategory.Clicker:
                // A direct cast, so a Clicker entity that is not an EntityMovingProducer throws
                // InvalidCastException.
                var _movingProducer = (EntityMovingProducer)_entityProducer;
                // Clickers show the icon of their current request data.
                Bubbles.ShowCustom(_entityProducer.BubbleNode, "ind", Bubbles.BIcon(_movingProducer.Request.Data.icon, null));
                break;
            default:
                Bubbles.ShowCustom(_entityProducer.BubbleNode, "ind", Bubbles.BZzz(2f, 2f));
                break;
        }
    }

    static void ShowBubble(EntityProducer _house)
    {
        if (!_house.Player.IsCurrent() || _house as EntityFarm != null)
            return;

        var _bubblesRoot = _house.BubbleNode;

        if (_bubblesRoot == null)
            return;

        if (_house.ViewObject != null)
            Bubbles.StopNodeRoutines(_bubblesRoot);

        // The drop comes from the producer itself rather than its jobs, and items are not filtered
        // by count.
        var _drop = _house.GetDrop();

        if (_drop.Length == 0)
            return;

        List<Bubble> _bubbles = new List<Bubble>(_drop.Length);

        List<int> _itemIds = new List<int>(_drop.Length);

        for (int _count = 0; _count < _drop.Length; _count++)
        {
            var _item = _drop[_count];

            // Only the first item with each id makes a bubble.
            if (_itemIds.Contains(_item.ID))
                continue;

            _itemIds.Add(_item.ID);

            // The basic currency id gets a coin bubble and the secondary currency a good bubble;
            // every other item gets a drop bubble with its icon.
            if (_item.ID == ItemDatabase.instance.basicCurrencyId)
            {
                _bubbles.Add(Bubbles.BCoin());
            }
            else if (_item.ID == ItemDatabase.instance.secondaryCurrency.id)
            {
                _bubbles.Add(Bubbles.BGood());
            }
            else
            {
                _bubbles.Add(Bubbles.BDrop(_item.AsItem.icon, null));
            }
        }

        Bubbles.ShowCustom(_house.BubbleNode, "ind", 2f, _bubbles.ToArray());

        // The shine is added only when bonus time is enabled in the job settings and a bonus is
        // running.
        if (_house.jobs.Settings.UseBonusTime && _house.jobs.BonusActive)
            ShowShine(_house);
    }

    static void ShowShine(EntityProducer _house)
    {
        if (!_house.Player.IsCurrent())
            return;

        var _bubblesRoot = _house.BubbleNode;

        if (_bubblesRoot == null)
            return;

        Bubbles.ShowShine(_bubblesRoot);
    }
}
