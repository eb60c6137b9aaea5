// Stand-in for fastJSONModPlaylive.JSON (Parse, ToJSON): real JSON on Dictionary<string, object> and List<object>.
namespace fastJSONModPlaylive
{
    public static class JSON
    {
        // Objects become Dictionary<string, object>, arrays List<object>, integers long, other numbers double.
        public static object Parse(string json)
        {
            return JsonText.Parse(json, false, true);
        }

        public static string ToJSON(object obj)
        {
            return JsonText.Write(obj);
        }
    }
}
