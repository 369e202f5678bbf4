using System;
using Mimenia.SDK;

/// <summary>
/// The city's name board. The name is kept with the player (PlayerData key "city"); each load of
/// the home player tells it to OnNameLoad, the default name while the city has none.
/// </summary>
public static class CityBillboard
{
	public static event Action<string> OnNameLoad;

	static CityBillboard()
	{
		PlayerData.SerializationSubscribe<string>("city", null, OnLoad);
	}

	private static void OnLoad(Player _player, string _name)
	{
		if (_player.IsCurrent() && OnNameLoad != null)
			OnNameLoad(string.IsNullOrEmpty(_name) ? Language.Get("city_name") : _name);
	}
}
