using Mimenia.SDK.Entities;
using Mimenia.SDK.Zones;
using Mimenia.SDK;


/// <summary>
/// Этот объект прячит вьюху, скрывая при этом аватар с картой
/// </summary>
	[HideEntities]
    public class EntityZoneHider : EntityBase
	{

		 Area Owner;
		protected override void Init()
		{
			var data = GetData<ComponentMapObjectData>();
			// The marker cannot be clicked at priority 5.
			data.IsClickableSet(this, false, 5);

			if (!ComponentMapObject.GetBounds(this, false).HasValue)
			{
				 return ;
			}

		}

		/// <summary>
		/// Runs only when the area unlocks (true); it unsubscribes before destroying so it is not
		/// called again.
		/// </summary>
		private void Suicide(bool  _b)
		{
			if (_b == false)
				return;
			Owner.OnUnlocked -= Suicide;
			Destroy();
				
		}
	}
