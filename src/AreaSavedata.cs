/*
 * Saves and restores area data in the player's stored state: each area's serialized entry goes
 * into the array "o", and loading hands entries back to areas by index before AreaManager.Apply
 * pushes the resulting states.
 */
using Mimenia.SDK;
using Mimenia.SDK.Extension;

public class AreaSavedata : PlayerStored
{
	#region Константы
	public const string NameShort = "zn",
					 NameFull = "Zones";
	#endregion

	private void Awake()
	{
		Player.OnAfterLoaded += ApplyAreas;
	}

	private void OnDestroy()
	{
		Player.OnAfterLoaded -= ApplyAreas;
	}

	#region Парсинг JSON

	/// <summary>
	/// Конвертация из JSON
	/// </summary>
	/// <param name="_data">данные JSON</param>
	public override void Deserialize(JsonObject _data)
	{
		foreach (var area in AreaManager.instance.Areas)
			area.BeforeDeserialize();

		JsonArray arr = _data.Get<JsonArray>("o");

		if (arr != null)
		{
			for (int i = arr.Count - 1; i >= 0; --i)
			{
				var areaData = arr[i] as JsonObject;

				// An entry is either an object whose "i" holds the area index or a bare value that
				// is the index itself, with -1 when neither gives one.
				var areaIndex = areaData != null ? areaData.Get("i", -1) : arr[i].Cast(-1);
				var area = AreaManager.instance[areaIndex];

				if (area != null)
					area.Deserialize(arr[i]);
				else
				{
					// With no area at that index, every area whose OwnerIndex equals it is set
					// open instead.
					foreach (var myArea in AreaManager.instance.Areas)
						if (myArea.OwnerIndex == areaIndex)
							myArea.Set(true, false);
				}
			}
		}

		AreaManager.instance.Apply();
	}

	/// <summary>
	/// Конвертация в JSON
	/// </summary>
	/// <returns>данные JSON</returns>
	public override JsonObject Serialize()
	{
		var arr = new JsonArray();
		JsonObject ser;
		foreach (Area area in AreaManager.instance.Areas)
		{
			ser = area.Serialize();
			if (ser != null)
				arr.Add(ser);
		}

		// No area produced data, so nothing is stored.
		if (arr.Count == 0)
			return null;

		ser = new JsonObject();
		ser["o"] = arr;
		return ser;
	}
	#endregion

	private void ApplyAreas(Player player, bool isFirstLoad)
	{
		// Player.OnAfterLoaded is static, so only loads of this component's own player reapply the
		// areas.
		if (player == this.Player)
			AreaManager.instance.Apply();
	}
}
