using System;
using UnityEngine;

/// <summary>
/// Passes an animation clip's event on to whoever set OnAnimationEvent.
/// </summary>
public class AnimationEventPasser : MonoBehaviour
{
	public Action OnAnimationEvent;

	/// <summary>
	/// Called by the event of the clip.
	/// </summary>
	public void PassEvent()
	{
		if (OnAnimationEvent != null)
			OnAnimationEvent();
	}
}
