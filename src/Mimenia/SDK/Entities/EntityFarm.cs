namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A field: a producer whose crop shows on the field itself, with no bubble over it.
	/// </summary>
	public class EntityFarm : EntityProducer
	{
		/// <summary>
		/// No field of the home player grows the item or holds it to collect: all of it was sown
		/// and spent.
		/// </summary>
		public static bool IsAllSpent(int _itemId)
		{
			foreach (EntityBase entity in Player.Current.Entities.GetEntities(EntityCategory.Farm))
			{
				var farm = entity as EntityFarm;
				if (farm == null) continue;
				EntityJob job = farm.jobs.GetCurrentJob();
				if ((job != null && job.ID == _itemId) || farm.GetDrop().Contains(_d => _d.ID == _itemId))
					return false;
			}
			return true;
		}
	}
}
