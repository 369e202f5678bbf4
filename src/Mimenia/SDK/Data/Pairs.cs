using System;

/// <summary>
/// A range of two ints, Left to Right.
/// </summary>
[Serializable]
public class IntPair
{
	public int Left;
	public int Right;

	public IntPair()
	{
	}

	public IntPair(int _left, int _right)
	{
		Left = _left;
		Right = _right;
	}
}

/// <summary>
/// A range of two floats, Left to Right.
/// </summary>
[Serializable]
public class FloatPair
{
	public float Left;
	public float Right;

	public FloatPair()
	{
	}

	public FloatPair(float _left, float _right)
	{
		Left = _left;
		Right = _right;
	}
}
