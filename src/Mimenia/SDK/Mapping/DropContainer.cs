using UnityEngine;

namespace Mimenia.SDK.Mapping
{
	/// <summary>
	/// Points for the drops of items shown on the HUD.
	/// </summary>
	public static class DropContainer
	{
		/// <summary>
		/// The transform's point as the HUD camera sees it on the HUD's plane, where the item
		/// particles fly.
		/// </summary>
		public static Vector3 GetCameraPoint(Transform _transform)
		{
			Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(HUD.Camera, _transform.position);
			Vector3 point;
			RectTransformUtility.ScreenPointToWorldPointInRectangle(HUD.rect, screenPoint, HUD.Camera, out point);
			return point;
		}
	}
}
