using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Joins the entity categories to the database components their entities carry.
/// </summary>
public static class EntityConnections
{
	/// <summary>
	/// Empty for a category the database has no settings for.
	/// </summary>
	public static List<ScriptableObject> CategoryComponentList(EntityCategory _category)
	{
		var settings = EntityDatabase.instance.categorySettings.Find(_c => _c.category == _category);
		return settings != null ? settings.Components : new List<ScriptableObject>();
	}
}
