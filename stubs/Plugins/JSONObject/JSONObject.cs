// Stands in for the JSONObject class of a third-party JSON asset: a JSON value (object, array, string, number,
// bool or null) parsed from text and written back, with the members ProfileConverter calls; it reads through
// System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    /// <summary>An array's values, or an object's, in the order of keys.</summary>
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    public string str;
    public float n;
    public bool b;

    /// <summary>The value the text holds; empty text, or text that is not JSON, is null.</summary>
    public JSONObject(string _json)
    {
        if (string.IsNullOrWhiteSpace(_json))
            return;
        try
        {
            using (var document = JsonDocument.Parse(_json))
                Read(document.RootElement);
        }
        catch (JsonException)
        {
        }
    }

    public JSONObject(int _value)
    {
        type = Type.NUMBER;
        n = _value;
    }

    private JSONObject(JsonElement _element)
    {
        Read(_element);
    }

    private void Read(JsonElement _element)
    {
        switch (_element.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                foreach (var property in _element.EnumerateObject())
                {
                    keys.Add(property.Name);
                    list.Add(new JSONObject(property.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                foreach (var value in _element.EnumerateArray())
                    list.Add(new JSONObject(value));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = _element.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                n = _element.GetSingle();
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = _element.GetBoolean();
                break;
        }
    }

    public bool HasField(string _name)
    {
        return type == Type.OBJECT && keys.Contains(_name);
    }

    /// <summary>The object's field of that name; null when it has none.</summary>
    public JSONObject GetField(string _name)
    {
        int index = HasField(_name) ? keys.IndexOf(_name) : -1;
        return index >= 0 ? list[index] : null;
    }

    /// <summary>Sets the field, or adds it; a null value becomes an object.</summary>
    public void SetField(string _name, JSONObject _value)
    {
        if (type == Type.NULL)
            type = Type.OBJECT;
        int index = keys.IndexOf(_name);
        if (index >= 0)
        {
            list[index] = _value;
            return;
        }
        keys.Add(_name);
        list.Add(_value);
    }

    /// <summary>Adds a value to the array; a null value becomes an array.</summary>
    public void Add(JSONObject _value)
    {
        if (type == Type.NULL)
            type = Type.ARRAY;
        list.Add(_value);
    }

    /// <summary>The value as JSON text (a string in its quotes).</summary>
    public override string ToString()
    {
        using (var stream = new MemoryStream())
        {
            using (var writer = new Utf8JsonWriter(stream))
                Write(writer);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    private void Write(Utf8JsonWriter _writer)
    {
        switch (type)
        {
            case Type.OBJECT:
                _writer.WriteStartObject();
                for (int i = 0; i < list.Count; i++)
                {
                    _writer.WritePropertyName(keys[i]);
                    if (list[i] == null) _writer.WriteNullValue();
                    else list[i].Write(_writer);
                }
                _writer.WriteEndObject();
                break;
            case Type.ARRAY:
                _writer.WriteStartArray();
                foreach (JSONObject value in list)
                    if (value == null) _writer.WriteNullValue();
                    else value.Write(_writer);
                _writer.WriteEndArray();
                break;
            case Type.STRING:
                _writer.WriteStringValue(str);
                break;
            case Type.NUMBER:
                _writer.WriteRawValue(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                _writer.WriteBooleanValue(b);
                break;
            default:
                _writer.WriteNullValue();
                break;
        }
    }
}
