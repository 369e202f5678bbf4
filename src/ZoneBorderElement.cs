/*
 * Base for a piece placed along a zone border. Init sets up a clone for one side and returns the
 * length it takes along the line, and Arrange tells ZoneBorder.DrawLine how to fit the pieces into
 * a segment.
 */
using System.Collections.Generic;
using Mimenia.SDK.DataBase.LocalStorage;
using UnityEngine;
using Random = UnityEngine.Random;

public abstract class ZoneBorderElement : MonoBehaviour
{
	public enum Side
	{
        BackLeft,
		BackRight,
		FrontRight,
		FrontLeft,
		// A line along x or along z (as AreaManager names them): even sides run along x.
		X = BackLeft,
		Y = BackRight
	}

	public enum Arrange
	{
		NotChanged,
		Stretch,
		Fit,
		Upscale
	}

	[HideInInspector] [SerializeField] protected Transform Trans;

    [HideInInspector]
    [SerializeField]
    public SpriteRenderer Renderer;

    public Arrange ArrangeType = Arrange.NotChanged;

	public abstract float Init(Side _side);

    protected virtual void Reset()
    {
        Trans = transform;
        // Caches the transform and a SpriteRenderer; subclasses call this from Init when Renderer
        // is unset.
        Renderer = GetComponentInChildren<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
    }

    protected T Choose<T>(params T[] _values)
    {
        return (_values as IList<T>).GetRandom();
    }
}
