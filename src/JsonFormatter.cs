using System.Text;

/// <summary>
/// Indents JSON text for reading.
/// </summary>
public static class JsonFormatter
{
	#region Methods

	/// <summary>
	/// One value per line, nested values indented by a tab; strings are copied unchanged.
	/// </summary>
	public static string prettyPrint(string _json)
	{
		if (_json == null)
			return null;
		var builder = new StringBuilder();
		int depth = 0;
		bool inString = false;
		for (int i = 0; i < _json.Length; i++)
		{
			char c = _json[i];
			if (inString)
			{
				builder.Append(c);
				if (c == '\\' && i + 1 < _json.Length)
					builder.Append(_json[++i]);
				else if (c == '"')
					inString = false;
				continue;
			}
			switch (c)
			{
				case '"':
					inString = true;
					builder.Append(c);
					break;
				case '{':
				case '[':
					builder.Append(c).Append('\n').Append('\t', ++depth);
					break;
				case '}':
				case ']':
					builder.Append('\n').Append('\t', --depth).Append(c);
					break;
				case ',':
					builder.Append(c).Append('\n').Append('\t', depth);
					break;
				case ':':
					builder.Append(": ");
					break;
				default:
					if (!char.IsWhiteSpace(c))
						builder.Append(c);
					break;
			}
		}
		return builder.ToString();
	}
	#endregion
}
