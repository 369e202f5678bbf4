/*
 * Tutorial condition that completes when the targeted trader reports a purchase. Begin subscribes
 * to OnBought and End unsubscribes; with no target, Begin only logs an error.
 */
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialConditionTraderBought : TutorialCondition
{
  public const string Name = "Behaviour/EntityTrader/OnBought";
  private EntityTrader target = null;


  protected override void Begin()
  {
    target = GetTarget<EntityTrader>();
    if( target == null )
    {
      Debug.LogError("No Traders selected");
      return;
    }

    target.OnBought += Complete;
  }

  protected override void End()
  {
    if( target == null )
      return;

    target.OnBought -= Complete;
    target = null;
  }

  /// <summary>
  /// Adapts the event's signature to the base class's parameterless Complete.
  /// </summary>
  void Complete( EntityTrader.ItemFlagged _itemFlagged )
  {
    Complete();
  }
}
