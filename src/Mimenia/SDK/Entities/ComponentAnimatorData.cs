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
		/// The seconds left of the animation the view plays; 0 without a view.
		/// </summary>
		public float TimeTillAnimationEnd
		{
			get
			{
				Animator animator = FirstAnimator();
				if (animator == null)
					return 0f;
				AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
				return info.length * Mathf.Max(0f, 1f - info.normalizedTime);
			}
		}

		/// <summary>
		/// The length in seconds of the animation the view plays; 0 without a view.
		/// </summary>
		public float AnimationLength
		{
			get
			{
				Animator animator = FirstAnimator();
				return animator != null ? animator.GetCurrentAnimatorStateInfo(0).length : 0f;
			}
		}

		/// <summary>
		/// Whether an animator of the view has the parameter.
		/// </summary>
		public bool HasParameter(int _nameHash)
		{
			foreach (Animator animator in animators)
				if (animator != null && animator.HasParameter(_nameHash))
					return true;
			return false;
		}

		/// <summary>
		/// Sets the bool parameter on the view's animators.
		/// </summary>
		public void SetBool(int _nameHash, bool _value)
		{
			foreach (Animator animator in animators)
				if (animator != null && animator.isActiveAndEnabled)
					animator.SetBool(_nameHash, _value);
		}

		private Animator FirstAnimator()
		{
			foreach (Animator animator in animators)
				if (animator != null && animator.isActiveAndEnabled)
					return animator;
			return null;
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
