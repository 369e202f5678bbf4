using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Hides a field from the inspector while the game plays.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class HideInPlayAttribute : PropertyAttribute
	{
	}

	/// <summary>
	/// Marks an entity behaviour that the editor's entity lists leave out.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class HideEntitiesAttribute : Attribute
	{
	}
}
