// Shared JSON reader and writer behind the MiniJSON, Facebook.MiniJSON and fastJSON stand-ins (parsing is done by
// System.Text.Json; the result is plain objects: dictionaries, lists, strings, numbers, booleans and null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

internal static class JsonText
{
    // Objects become Hashtable or Dictionary<string, object>, arrays ArrayList or List<object>; numbers double, or long
    // when integral and asked for. Returns null for text that is not JSON.
    internal static object Parse(string json, bool hashtables, bool integersAsLong)
    {
        if (json == null) return null;
        try
        {
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                return Convert(doc.RootElement, hashtables, integersAsLong);
        }
        catch (JsonException) { return null; }
    }

    static object Convert(JsonElement e, bool hashtables, bool integersAsLong)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.Object:
                IDictionary dict = hashtables ? new Hashtable() : (IDictionary)new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value, hashtables, integersAsLong);
                return dict;
            case JsonValueKind.Array:
                IList list = hashtables ? new ArrayList() : (IList)new List<object>();
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item, hashtables, integersAsLong));
                return list;
            case JsonValueKind.String: return e.GetString();
            case JsonValueKind.Number:
                if (integersAsLong && e.TryGetInt64(out long l)) return l;
                return e.GetDouble();
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            default: return null;
        }
    }

    internal static string Write(object value)
    {
        StringBuilder sb = new StringBuilder();
        Write(sb, value);
        return sb.ToString();
    }

    static void Write(StringBuilder sb, object value)
    {
        switch (value)
        {
            case null: sb.Append("null"); break;
            case string s: WriteString(sb, s); break;
            case bool b: sb.Append(b ? "true" : "false"); break;
            case char c: WriteString(sb, c.ToString()); break;
            // In this stub, non-finite floats and doubles are written as 0, whereas MiniJSON
            // itself writes them with the R format, which gives text such as NaN.
            case float f: sb.Append(float.IsFinite(f) ? f.ToString("R", CultureInfo.InvariantCulture) : "0"); break;
            case double d: sb.Append(double.IsFinite(d) ? d.ToString("R", CultureInfo.InvariantCulture) : "0"); break;
            case Enum en: WriteString(sb, en.ToString()); break;
            case IConvertible n when n.GetTypeCode() >= TypeCode.SByte && n.GetTypeCode() <= TypeCode.Decimal:
                sb.Append(n.ToString(CultureInfo.InvariantCulture)); break;
            case IDictionary dict:
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in dict)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    WriteString(sb, System.Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    sb.Append(':');
                    Write(sb, entry.Value);
                }
                sb.Append('}');
                break;
            case IEnumerable items:
                sb.Append('[');
                bool firstItem = true;
                foreach (object item in items)
                {
                    if (!firstItem) sb.Append(',');
                    firstItem = false;
                    Write(sb, item);
                }
                sb.Append(']');
                break;
            default: WriteString(sb, System.Convert.ToString(value, CultureInfo.InvariantCulture)); break;
        }
    }

    static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
