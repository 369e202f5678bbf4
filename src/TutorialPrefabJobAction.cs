using System;
using UnityEngine;

/// <summary>
/// A tutorial prefab's job step: tells that a job action failed (its name) or succeeded (its name
/// and what its skip cost), as the statistics count them.
/// </summary>
public class TutorialPrefabJobAction : MonoBehaviour
{
    public static event Action<string> TutorialJobActionFail;
    public static event Action<string, int> TutorialJobActionSuccess;
}
