using System;
using UnityEngine;

/// <summary>
/// A tutorial prefab's purchase step: tells that a purchase action failed (its name), as the
/// statistics count it.
/// </summary>
public class TutorialPrefabBuyItem : MonoBehaviour
{
    public static event Action<string> TutorialPurchaseActionFail;
}
