/*
 * Abstract rule source that Area queries for each zone's unlock error, price, reward and unlock
 * duration.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

public abstract class AreaInfoController : MonoBehaviour
{
    public abstract string GetAreaUnlockable(Area _area);
    public abstract List<Item> GetAreaPrice(Area _area, List<Item> _customPrice);
    public abstract List<Item> GetAreaReward(Area _area, List<Item> _customReward);
    public abstract int GetAreaUnlockTime(Area _area, int _customTime);
}
