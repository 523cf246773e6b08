// Stand-in for the JSONObject plug-in: a JSON tree that parses text (through System.Text.Json) and
// prints it back as compact JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    /// <summary>Values of an array, or of an object in the order of its keys.</summary>
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public float n;
    public long i;
    public bool b;
    bool whole;
    static readonly JsonSerializerOptions plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public JSONObject() { }

    /// <summary>Throws when the text is not JSON.</summary>
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        // The maxDepth, storeExcessLevels and strict arguments are ignored, and the whole text is
        // parsed at once; the JSONObject plug-in stops parsing below maxDepth and can keep deeper
        // levels as raw text when storeExcessLevels is set.
        using (JsonDocument doc = JsonDocument.Parse(str))
            Read(doc.RootElement);
    }

    JSONObject(JsonElement e) { Read(e); }

    void Read(JsonElement e)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                type = Type.OBJECT;
                list = new List<JSONObject>();
                keys = new List<string>();
                foreach (JsonProperty p in e.EnumerateObject())
                {
                    keys.Add(p.Name);
                    list.Add(new JSONObject(p.Value));
                }
                break;
            case JsonValueKind.Array:
                type = Type.ARRAY;
                list = new List<JSONObject>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(new JSONObject(item));
                break;
            case JsonValueKind.String:
                type = Type.STRING;
                str = e.GetString();
                break;
            case JsonValueKind.Number:
                type = Type.NUMBER;
                double d = e.GetDouble();
                n = (float)d;
                i = (long)d;
                whole = e.TryGetInt64(out _);
                break;
            case JsonValueKind.True:
            case JsonValueKind.False:
                type = Type.BOOL;
                b = e.GetBoolean();
                break;
        }
    }

    public JSONObject GetField(string name)
    {
        if (type != Type.OBJECT) return null;
        int k = keys.IndexOf(name);
        return k < 0 ? null : list[k];
    }

    public void SetField(string name, JSONObject value)
    {
        if (type != Type.OBJECT)
        {
            type = Type.OBJECT;
            list = new List<JSONObject>();
            keys = new List<string>();
        }
        int k = keys.IndexOf(name);
        if (k < 0)
        {
            keys.Add(name);
            list.Add(value);
        }
        else
        {
            list[k] = value;
        }
    }

    public void SetField(string name, string value) => SetField(name, new JSONObject { type = Type.STRING, str = value });
    public void SetField(string name, int value) => SetField(name, new JSONObject { type = Type.NUMBER, n = value, i = value, whole = true });
    public void SetField(string name, float value) => SetField(name, new JSONObject { type = Type.NUMBER, n = value, i = (long)value });
    public void SetField(string name, bool value) => SetField(name, new JSONObject { type = Type.BOOL, b = value });

    /// <summary>Appends to an array; a null object becomes an array.</summary>
    public void Add(JSONObject value)
    {
        if (type != Type.ARRAY)
        {
            type = Type.ARRAY;
            list = new List<JSONObject>();
        }
        list.Add(value);
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                sb.Append(JsonSerializer.Serialize(str, plain));
                break;
            case Type.NUMBER:
                if (whole || n == Math.Floor(n) && Math.Abs(n) < 1e15) sb.Append(whole ? i : (long)n);
                else sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.ARRAY:
            case Type.OBJECT:
                sb.Append(type == Type.ARRAY ? '[' : '{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (type == Type.OBJECT) sb.Append(JsonSerializer.Serialize(keys[k], plain)).Append(':');
                    list[k].Print(sb);
                }
                sb.Append(type == Type.ARRAY ? ']' : '}');
                break;
            default:
                sb.Append("null");
                break;
        }
    }
}
