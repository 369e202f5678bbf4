using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI.Windows;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Пауза игры средствами Time.timeScale
/// </summary>
public class TutorialActionPause : TutorialAction
{
    /// <summary>
    /// Only the name is declared here.
    /// </summary>
    public const string Name = "Misc/Pause";
}
