/*
 * Minimal drop target that offers its own GameObject and no animator or drop trigger name.
 */
using UnityEngine;
using Mimenia.SDK.GUI;

/// <summary>
/// Пример цели для перетаскивания кнопки с картинкой.
/// </summary>
public class DropTargetSample : MonoBehaviour, IDropTarget
{
	public GameObject GetTarget()
	{
		return this.gameObject;
	}

	public Animator GetAnimator()
	{
		return null;
	}

	public	string	GetAnimatorDropTriggerName()
	{
		return null;
	}
}
