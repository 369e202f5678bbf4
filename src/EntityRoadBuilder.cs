using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// Puts a road piece from the shop on the map: it follows the finger and, put down, is paid for
/// at its shop price; cancelled or unpaid, it goes away.
/// </summary>
public static class EntityRoadBuilder {

	public static EntityBase CreateDraggable(EntityData _road) {
		Vector3 _position = Map.SnapToNavGrid(GameCamera.instance.ScreenPointToNavCoord(), _road.GetSettings<ComponentMapObjectSettings>().Size.Ceil());
		EntityBase _piece = EntityBase.Create(_road, _position, null, Player.Current.Entities);
		EntityView _view = _piece.ViewObjectCreate();
		EntityBuildData _pack = _road.GetPack(Player.Current);
		_view.GetComponentInChildren<MapObject>().StartDrag(
			() => {
				if (_pack != null) {
					Payment.Pay(new Item(_pack.itemType.id, _pack.price), StatisticTag.BUILD, null, () => _piece.Destroy(), _view.gameObject);
				}
			},
			() => _piece.Destroy());
		return _piece;
	}
}
