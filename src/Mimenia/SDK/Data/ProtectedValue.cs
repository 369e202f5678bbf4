using System;

namespace Mimenia.SDK
{
	/// <summary>
	/// An int kept masked in memory, so a memory scanner does not find the plain value; it converts
	/// to and from int. A zero key (as in data written by hand) keeps the value plain.
	/// </summary>
	[Serializable]
	public struct ProtectedValue
	{
		private static readonly Random Keys = new Random();

		public int value;
		public int key;

		public ProtectedValue(int _value)
		{
			key = Keys.Next(1, int.MaxValue);
			value = _value ^ key;
		}

		public int Value
		{
			get { return value ^ key; }
		}

		public int count
		{
			get { return Value; }
		}

		public static implicit operator int(ProtectedValue _value)
		{
			return _value.Value;
		}

		public static implicit operator ProtectedValue(int _value)
		{
			return new ProtectedValue(_value);
		}

		public static ProtectedValue operator ++(ProtectedValue _value)
		{
			return _value.Value + 1;
		}

		public static ProtectedValue operator --(ProtectedValue _value)
		{
			return _value.Value - 1;
		}

		public override string ToString()
		{
			return Value.ToString();
		}
	}
}
