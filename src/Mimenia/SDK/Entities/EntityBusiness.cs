using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// A producer that runs its own trade, its first recipe (a mine); a tap is left to the
	/// business's own rules.
	/// </summary>
	public class EntityBusiness : EntityProducer
	{
		protected ComponentMapObjectData map;

		/// <summary>
		/// The animator of the view while it is shown.
		/// </summary>
		protected Animator anim;

		protected override bool OnSelect(bool _isSelf)
		{
			return false;
		}

		/// <summary>
		/// Starts the business's trade: its first recipe.
		/// </summary>
		public bool StartJob()
		{
			return StartJob(jobs.Settings.RecipeList.First(null));
		}

		protected override void OnViewEnable()
		{
			anim = ViewObject.GetComponentInChildren<Animator>();
			base.OnViewEnable();
		}
	}
}
