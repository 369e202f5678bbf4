using Mimenia.SDK.Entities;

namespace Mimenia.SDK
{
	/// <summary>
	/// The values an entry's filter settings (ComponentFilter) hold.
	/// </summary>
	public static class FilterValues
	{
		public static T GetValue<T>(this EntityData _data, string _key, T _default = default(T))
		{
			var settings = _data.GetSettings<ComponentFilterSettings>();
			return settings != null ? settings.GetValue(_key, _default) : _default;
		}
	}
}
