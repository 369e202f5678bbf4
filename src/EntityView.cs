using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// The object that shows an entity on the map: the root of its view, made by
/// EntityBase.ViewObjectCreate from the prefab of the entity's data.
/// </summary>
public class EntityView : MonoBehaviour
{
	/// <summary>
	/// Where the views of the entity's child entities go (unset: a "Children" node is made).
	/// </summary>
	public Transform ChildNode;

	/// <summary>
	/// Where the entity's bubbles show (unset: the view's root).
	/// </summary>
	public Transform BubbleNode;

	public EntityBase Entity { get; private set; }

	public Transform Transform { get; private set; }

	public void Init(EntityBase _entity)
	{
		Entity = _entity;
		Transform = transform;
		if (ChildNode == null)
		{
			ChildNode = new GameObject("Children").transform;
			ChildNode.SetParent(Transform, false);
		}
		if (BubbleNode == null)
			BubbleNode = Transform;
	}

	private void OnDestroy()
	{
		// A view destroyed with its scene or its parent's view is released by its entity too.
		if (Entity != null && ReferenceEquals(Entity.ViewObject, this))
			Entity.ViewObjectDestroy();
	}
}
