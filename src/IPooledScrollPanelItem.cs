using UnityEngine;

/// <summary>
/// A row of a PooledScrollPanel: the panel gives it an entry in Data, then OnShow draws it; OnHide
/// comes before the row goes back to the pool.
/// </summary>
public interface IPooledScrollPanelItem
{
	object Data { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }
	void OnShow();
	void OnHide();
}
