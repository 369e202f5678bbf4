/*
 * Builds a rectangular border of repeated elements around a zone. Setting Size clamps x and z to
 * at least 1. On a change it destroys the previous "zone" child and draws four lines of Element
 * clones, one per side, centered on the object and moved by Offset. DrawLine lays parts along a
 * segment, each part reporting its own length, and then positions, trims or scales them according
 * to the element's Arrange type. The zone child is shown and hidden with this component, and Reset
 * finds an existing child by name.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZoneBorder : MonoBehaviour 
{
	[HideInInspector] [SerializeField] private Transform trans;
	public ZoneBorderElement Element;


    [HideInInspector]
    public Vector3 Offset;
	
	[Candlelight.PropertyBackingField("Size")]
	[SerializeField]
	private Vector3 size;

	private void OnEnable()
	{
		if (trans != null)
			trans.gameObject.SetActive(true);
	}

	private void OnDisable()
	{
		if (trans != null)
			trans.gameObject.SetActive(false);
	}

	class TempItem
	{
		public ZoneBorderElement Element;
		public float pathPosition;

		public TempItem(ZoneBorderElement _elem, float _pos)
		{
			Element = _elem;
			pathPosition = _pos;
		}
	}

	public Vector3 Size
	{
		get { return size; }
		set
		{
			// Example: (0.5, 2, 3) becomes (1, 2, 3); y passes through unchanged.
			value = new Vector3(Mathf.Max(value.x, 1), value.y, Mathf.Max(1, value.z));
			if (size == value)
				return;
			size = value;
			Regenerate();
		}
	}

	void Regenerate()
	{
		if (trans != null)
			DestroyImmediate(trans.gameObject);

		// With no Element, the old border is removed and nothing replaces it.
		if (Element == null) return;

		var gameObject = new GameObject("zone");
		trans = gameObject.transform;
		trans.SetParent(transform, false);

		DrawLine(Vector3.zero, new Vector3(Size.x, 0,0), ZoneBorderElement.Side.BackLeft).SetParent(trans, false);
		DrawLine(new Vector3(0,0,Size.z), new Vector3(Size.x, 0,Size.z), ZoneBorderElement.Side.FrontRight).SetParent(trans, false);
		DrawLine(Vector3.zero, new Vector3(0,0,Size.z), ZoneBorderElement.Side.BackRight).SetParent(trans,false);
		DrawLine(new Vector3(Size.x,0,0), new Vector3(Size.x,0,Size.z), ZoneBorderElement.Side.FrontLeft).SetParent(trans,false);

		// The rectangle is drawn from the origin to (Size.x, 0, Size.z), so shifting it back by
		// half the size centers it.
		trans.localPosition = new Vector3(-size.x*0.5f, 0, -size.z*0.5f) + Offset;
	}

	public static Transform DrawFloor(Vector3 _min, Vector3 _max, GameObject _floor)
    {
	    // Clones the floor prefab and sizes every ZoneBorderPlane under it to the given corners;
	    // the clone is returned without a parent.
	    var target = Instantiate(_floor.gameObject);
	    var planes = target.GetComponentsInChildren<ZoneBorderPlane>();
	    foreach (var plane in planes)
	    {
	        plane.SetSize(_min, _max);
	    }

        return target.transform;
    }

	public Transform DrawLine(Vector3 _from, Vector3 _to, ZoneBorderElement.Side _side)
	{
		return DrawLine(_from, _to, _side, Element);
	}


    public static Transform DrawLine(Vector3 _from, Vector3 _to, ZoneBorderElement.Side _side, ZoneBorderElement _element)
    {
	    Vector3 offset = Vector3.zero;

	    Transform lineTrans = new GameObject(_side.ToString()).transform;

	    var cashedParts = new List<TempItem>();
	    var max = (_to-_from).magnitude;
		var pos = 0f;
		
		// Each pass clones one part and advances by the length that the part's Init returned.
		while (pos < max)
		{
			var c = MakePart(0,0, _element, _side, lineTrans);
			cashedParts.Add(c);
			pos += c.pathPosition;
			// For every arrangement except Stretch, a part that overruns the segment is removed
			// and its length taken back. Fit and Upscale then split the leftover space into equal
			// margins. Example: a segment of 10 with parts of 3 keeps three parts, pos 9, and a
			// margin of 0.5.
			if (pos > max && _element.ArrangeType != ZoneBorderElement.Arrange.Stretch)
			{
				cashedParts.Remove(c);
				DestroyImmediate(c.Element.gameObject);
				pos -= c.pathPosition;
				
				if(_element.ArrangeType == ZoneBorderElement.Arrange.Fit 
				   || _element.ArrangeType == ZoneBorderElement.Arrange.Upscale)
				{
					var _delta = (max - pos)*0.5f;
					offset = (int)_side % 2 == 0 ? new Vector3(_delta, 0, 0) : new Vector3(0, 0, _delta);
				}
				
				break;
			}
		}
		
		// Stretch divides by the total part length, so the parts are squeezed to fill the segment
		// exactly; the other modes divide by the segment length and keep the parts' own spacing.
		var _part = 1.0f/(_element.ArrangeType == ZoneBorderElement.Arrange.Stretch ? pos : max);
		var _cur = 0f;
		for (int i = 0; i < cashedParts.Count; i++)
		{
			// Using += keeps the local offset that the element's Init already set.
			cashedParts[i].Element.transform.localPosition += Vector3.Lerp(_from, _to, _cur) + offset;
			_cur += cashedParts[i].pathPosition*_part;
			// Only the ZoneBorderElement component is destroyed; the positioned clone and its
			// renderer stay.
			DestroyImmediate(cashedParts[i].Element);
		}

		if (cashedParts.Count > 0 && _element.ArrangeType == ZoneBorderElement.Arrange.Upscale)
		{
			// Upscale scales the whole line in x and z by max/pos: a segment of 10 over 9 gives
			// about 1.11.
			var scale = max/pos;
			lineTrans.transform.localScale = new Vector3(scale, 1, scale);
		}

		
		
        return lineTrans;
    }

	static TempItem MakePart(float _x, float _y, ZoneBorderElement _element, ZoneBorderElement.Side _side, Transform _parent)
	{
		var g = Instantiate(_element.gameObject);
		var trans = g.transform;
		trans.SetParent(_parent, false);
		trans.localPosition = new Vector3(_x, 0, _y);
		var _zb = g.GetComponent<ZoneBorderElement>();
		return new TempItem(_zb, _zb.Init(_side));
	}

	TempItem MakePart(float _x, float _y, ZoneBorderElement.Side _side, Transform _parent = null)
	{
		return MakePart(_x, _y, Element, _side, _parent ?? trans);
	}

	private void Reset()
	{
		var _t = gameObject.FindChildGameObject("zone");
		trans = _t ? _t.transform : null;
	}
}
