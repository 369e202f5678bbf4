using UnityEngine;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// An object a dragged picture button can be dropped on: the object that takes it, and the
	/// animator trigger it plays when something is dropped (none when null).
	/// </summary>
	public interface IDropTarget
	{
		GameObject GetTarget();
		Animator GetAnimator();
		string GetAnimatorDropTriggerName();
	}
}
