using UnityEngine;

/// <summary>Hides a field in the inspector while the game plays.</summary>
public class HideInPlayAttribute : PropertyAttribute
{
}
