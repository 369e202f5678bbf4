using System;
using JetBrains.Annotations;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Which update lists of its component an entity's component data joins (ComponentUpdate).
	/// </summary>
	[Flags]
	public enum UpdateEvent
	{
		Noone = 0,
		Frame = 1 << 0,
		Second = 1 << 1
	}

	/// <summary>
	/// A database component (a ScriptableObject held by the database's DBComponentManager): it makes
	/// a data object for each entity that requires it, keeps the settings of the entries and
	/// categories, and updates its data objects.
	/// </summary>
	public interface iComponent
	{
		string NameShort();
		string NameFull();
		void OnCreate();
		void Init();
		void Update();

		iComponentSettings GetDefaults([NotNull] string _key);
		void RemoveSettings(iComponentSettings _settings);

		iComponentData MakeData(EntityBase _entity);
		void Subscribe(iComponentData _data);
		void Unsubscribe(iComponentData _data);
	}

	/// <summary>
	/// The state a component keeps for one entity; saved with the entity under the component's short
	/// name.
	/// </summary>
	public interface iComponentData : ISerializable<JsonObject>
	{
		EntityBase Entity { get; }
		iComponent GetOwner { get; }

		void Init(EntityBase _entity, iComponent _component);
		void Destroy();
		void UpdateFrame();
		void UpdateSecond(float _delta);
		void OnViewEnable(EntityView _viewObject);
		void OnViewDisable();
		string NameShort();
	}

	/// <summary>
	/// The settings a component keeps for a database entry, or for a category of entries.
	/// </summary>
	public interface iComponentSettings
	{
		iComponent Owner { get; }
		bool GotUniqueSettings { get; }

		void Init(iComponent _owner, DatabaseEntry _data, [NotNull] string _categoryKey);
		string GetCategory();
		void OnGUIChanged();
		void Destroy();
	}
}
