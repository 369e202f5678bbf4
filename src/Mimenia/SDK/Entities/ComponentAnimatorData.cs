using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// The animation state an entity shows; its view's animators play it, and a new view takes up
	/// the state the entity is in.
	/// </summary>
	[Serializable]
	public class ComponentAnimatorData : ComponentDataBase<ComponentAnimator, ComponentAnimatorSettings>
	{
		private string state;
		private Animator[] animators = new Animator[0];

		public void SwitchToState(string _state)
		{
			state = _state;
			foreach (Animator animator in animators)
				if (animator != null && animator.isActiveAndEnabled)
					animator.Play(_state);
		}

		public override void OnViewEnable(EntityView _viewObject)
		{
			base.OnViewEnable(_viewObject);
			animators = _viewObject.GetComponentsInChildren<Animator>(true);
			if (state != null)
				SwitchToState(state);
		}

		public override void OnViewDisable()
		{
			base.OnViewDisable();
			animators = new Animator[0];
		}
	}

	public class ComponentAnimatorSettings : ComponentSettingsBase
	{
	}
}
