/*
 * Parses JSON by recursive descent over one position index that every helper moves forward by ref,
 * and writes JSON by a recursive walk that picks each value's form from its runtime type.
 * Deserialize starts the reader at 0, requires that only whitespace follows the top value, and
 * turns any FormatException thrown on the way into null. Next peeks at the next non-space
 * character without consuming it, while Expect and the parse methods consume what they read.
 * Serialize builds all its text in one StringBuilder.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

/// <summary>
/// Reads and writes JSON text: objects load as JsonObject, arrays as JsonArray, whole numbers as long,
/// other numbers as double.
/// </summary>
public static class MiniJson
{
	#region Methods

	/// <summary>
	/// Null when the text is null or not valid JSON.
	/// </summary>
	public static object Deserialize(string _json)
	{
		// The text "null" also yields null, so a null result does not tell a valid null from bad
		// input.
		if (_json == null)
			return null;
		try
		{
			int pos = 0;
			object result = ParseValue(_json, ref pos);
			SkipSpace(_json, ref pos);
			// Trailing text makes the whole input invalid: "{}x" stops at position 2 of 3 and
			// gives null.
			return pos == _json.Length ? result : null;
		}
		catch (FormatException)
		{
			return null;
		}
	}

	public static string Serialize(object _value)
	{
		var builder = new StringBuilder();
		Write(builder, _value);
		return builder.ToString();
	}

	private static void SkipSpace(string _json, ref int _pos)
	{
		while (_pos < _json.Length && char.IsWhiteSpace(_json[_pos]))
			_pos++;
	}

	private static char Next(string _json, ref int _pos)
	{
		SkipSpace(_json, ref _pos);
		if (_pos >= _json.Length)
			throw new FormatException("Unexpected end of JSON");
		return _json[_pos];
	}

	private static void Expect(string _json, ref int _pos, char _char)
	{
		if (Next(_json, ref _pos) != _char)
			throw new FormatException("Expected " + _char + " at " + _pos);
		_pos++;
	}

	private static object ParseValue(string _json, ref int _pos)
	{
		char c = Next(_json, ref _pos);
		if (c == '{')
		{
			var obj = new JsonObject();
			_pos++;
			// An empty object is accepted only right after the brace; past a comma a key must
			// follow, so {"a":1,} fails.
			if (Next(_json, ref _pos) == '}')
			{
				_pos++;
				return obj;
			}
			while (true)
			{
				if (Next(_json, ref _pos) != '"')
					throw new FormatException("Expected a key at " + _pos);
				string key = ParseString(_json, ref _pos);
				Expect(_json, ref _pos, ':');
				obj[key] = ParseValue(_json, ref _pos);
				if (Next(_json, ref _pos) == ',')
				{
					_pos++;
					continue;
				}
				Expect(_json, ref _pos, '}');
				return obj;
			}
		}
		if (c == '[')
		{
			var arr = new JsonArray();
			_pos++;
			// After a comma the loop parses another value, so [1,] reaches ParseNumber with no
			// digits and fails.
			if (Next(_json, ref _pos) == ']')
			{
				_pos++;
				return arr;
			}
			while (true)
			{
				arr.Add(ParseValue(_json, ref _pos));
				if (Next(_json, ref _pos) == ',')
				{
					_pos++;
					continue;
				}
				Expect(_json, ref _pos, ']');
				return arr;
			}
		}
		if (c == '"')
			return ParseString(_json, ref _pos);
		// ParseWord checks only the word's letters; whatever follows is left to the caller, which
		// fails unless it is a separator or the end.
		if (ParseWord(_json, ref _pos, "true"))
			return true;
		if (ParseWord(_json, ref _pos, "false"))
			return false;
		if (ParseWord(_json, ref _pos, "null"))
			return null;
		return ParseNumber(_json, ref _pos);
	}

	private static bool ParseWord(string _json, ref int _pos, string _word)
	{
		if (string.CompareOrdinal(_json, _pos, _word, 0, _word.Length) != 0)
			return false;
		_pos += _word.Length;
		return true;
	}

	private static object ParseNumber(string _json, ref int _pos)
	{
		int start = _pos;
		// Takes any run of sign, digit, dot and exponent characters and lets the parsers judge it:
		// "12" gives long 12, "1e3" fails as a long and gives double 1000, and a whole number past
		// the long range also becomes a double.
		while (_pos < _json.Length && "+-0123456789.eE".IndexOf(_json[_pos]) >= 0)
			_pos++;
		string text = _json.Substring(start, _pos - start);
		long whole;
		if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
			return whole;
		double real;
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
			return real;
		throw new FormatException("Bad value at " + start);
	}

	private static string ParseString(string _json, ref int _pos)
	{
		var builder = new StringBuilder();
		_pos++;
		while (true)
		{
			if (_pos >= _json.Length)
				throw new FormatException("Unterminated string");
			char c = _json[_pos++];
			if (c == '"')
				return builder.ToString();
			if (c != '\\')
			{
				builder.Append(c);
				continue;
			}
			if (_pos >= _json.Length)
				throw new FormatException("Unterminated string");
			c = _json[_pos++];
			switch (c)
			{
				case 'b': builder.Append('\b'); break;
				case 'f': builder.Append('\f'); break;
				case 'n': builder.Append('\n'); break;
				case 'r': builder.Append('\r'); break;
				case 't': builder.Append('\t'); break;
				case 'u':
					// Exactly four hex digits must follow the u; bad digits throw FormatException
					// from int.Parse, which Deserialize turns into null.
					if (_pos + 4 > _json.Length)
						throw new FormatException("Bad escape");
					builder.Append((char)int.Parse(_json.Substring(_pos, 4), NumberStyles.HexNumber));
					_pos += 4;
					break;
				// Any other escaped character stands for itself, which covers the escaped quote,
				// backslash and slash.
				default: builder.Append(c); break;
			}
		}
	}

	private static void Write(StringBuilder _builder, object _value)
	{
		// The order of checks matters: a string is also IEnumerable, an enum is also IConvertible
		// with a numeric type code, and a dictionary is also IEnumerable, so each must be caught
		// before those later branches.
		if (_value == null)
			_builder.Append("null");
		else if (_value is string || _value is char || _value is Enum)
			WriteString(_builder, _value.ToString());
		else if (_value is bool)
			_builder.Append((bool)_value ? "true" : "false");
		else if (_value is float)
			_builder.Append(((float)_value).ToString("R", CultureInfo.InvariantCulture));
		else if (_value is double)
			_builder.Append(((double)_value).ToString("R", CultureInfo.InvariantCulture));
		else if (_value is IConvertible && ((IConvertible)_value).GetTypeCode() >= TypeCode.SByte && ((IConvertible)_value).GetTypeCode() <= TypeCode.Decimal)
			_builder.Append(Convert.ToString(_value, CultureInfo.InvariantCulture));
		else if (_value is IDictionary)
		{
			_builder.Append('{');
			bool first = true;
			foreach (DictionaryEntry entry in (IDictionary)_value)
			{
				if (!first)
					_builder.Append(',');
				first = false;
				// Keys are written with ToString, so a non-string key such as 5 becomes "5".
				WriteString(_builder, entry.Key.ToString());
				_builder.Append(':');
				Write(_builder, entry.Value);
			}
			_builder.Append('}');
		}
		else if (_value is IEnumerable)
		{
			_builder.Append('[');
			bool first = true;
			foreach (object item in (IEnumerable)_value)
			{
				if (!first)
					_builder.Append(',');
				first = false;
				Write(_builder, item);
			}
			_builder.Append(']');
		}
		else
			WriteString(_builder, _value.ToString());
	}

	private static void WriteString(StringBuilder _builder, string _text)
	{
		_builder.Append('"');
		foreach (char c in _text)
		{
			switch (c)
			{
				case '"': _builder.Append("\\\""); break;
				case '\\': _builder.Append("\\\\"); break;
				case '\n': _builder.Append("\\n"); break;
				case '\r': _builder.Append("\\r"); break;
				case '\t': _builder.Append("\\t"); break;
				default:
					if (c < ' ')
						_builder.Append("\\u").Append(((int)c).ToString("x4"));
					else
						_builder.Append(c);
					break;
			}
		}
		_builder.Append('"');
	}
	#endregion
}
