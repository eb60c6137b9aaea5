// Stand-in for the global MiniJSON class (JsonEncode/JsonDecode on Hashtable and ArrayList): real JSON, numbers decode
// as double.
public class MiniJSON
{
    // A Hashtable, ArrayList, string, double, bool or null; null also for text that is not JSON.
    public static object JsonDecode(string json)
    {
        return JsonText.Parse(json, true, false);
    }

    public static string JsonEncode(object json)
    {
        return JsonText.Write(json);
    }
}
