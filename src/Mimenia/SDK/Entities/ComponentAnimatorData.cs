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

		/// <summary>
		/// Whether an animator of the view has the parameter with that hash.
		/// </summary>
		public bool HasParameter(int _nameHash)
		{
			foreach (Animator animator in animators)
				if (animator != null && animator.HasParameter(_nameHash))
					return true;
			return false;
		}

		/// <summary>
		/// Sets the bool parameter on each animator of the view that has it.
		/// </summary>
		public void SetBool(int _nameHash, bool _value)
		{
			foreach (Animator animator in animators)
				if (animator != null && animator.HasParameter(_nameHash))
					animator.SetBool(_nameHash, _value);
		}

		/// <summary>
		/// The length in seconds of the current state of the view's first active animator (0 with
		/// none).
		/// </summary>
		public float AnimationLength
		{
			get
			{
				foreach (Animator animator in animators)
					if (animator != null && animator.isActiveAndEnabled)
						return animator.GetCurrentAnimatorStateInfo(0).length;
				return 0f;
			}
		}

		/// <summary>
		/// Seconds left until the current state of the view's first active animator plays to its end
		/// (0 with none, or once it has).
		/// </summary>
		public float TimeTillAnimationEnd
		{
			get
			{
				foreach (Animator animator in animators)
				{
					if (animator == null || !animator.isActiveAndEnabled)
						continue;
					AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
					return Mathf.Max(0f, (1f - info.normalizedTime) * info.length);
				}
				return 0f;
			}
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
