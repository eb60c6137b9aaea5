using System.Collections.Generic;
using System.Text.Json;

namespace TdF.ResourcesManagement
{
    /// <summary>
    /// Spreadsheets the files step downloaded, by name. A spreadsheet is a list of rows, each a
    /// Dictionary of column name to value (string, long, double, bool, or nested lists and
    /// dictionaries). The downloader saves them and sets SpreadsheetsLoaded once all are in.
    /// </summary>
    public static class DownloadedSpreadsheetData
    {
        private static readonly Dictionary<string, List<object>> spreadsheets = new Dictionary<string, List<object>>();

        public static bool SpreadsheetsLoaded;

        /// <summary>
        /// Every name saved since start, removed ones included, so a cleared cache drops them all.
        /// </summary>
        public static List<string> AllSpreadsheetsNames = new List<string>();

        public static void SaveSpreadsheet(string name, List<object> rows)
        {
            spreadsheets[name] = rows;
            if (!AllSpreadsheetsNames.Contains(name))
            {
                AllSpreadsheetsNames.Add(name);
            }
        }

        public static void SaveSpreadsheet(string name, string json)
        {
            SaveSpreadsheet(name, ParseSpreadsheet(json));
        }

        /// <summary>
        /// Null when no spreadsheet of that name was downloaded (or it was removed).
        /// </summary>
        public static List<object> LoadSpreadsheet(string name)
        {
            List<object> rows;
            return spreadsheets.TryGetValue(name, out rows) ? rows : null;
        }

        public static void RemoveSpreadsheet(string name)
        {
            spreadsheets.Remove(name);
        }

        public static void Clear()
        {
            spreadsheets.Clear();
            SpreadsheetsLoaded = false;
        }

        /// <summary>
        /// A JSON array of row objects; a single object is taken as a one-row spreadsheet.
        /// </summary>
        public static List<object> ParseSpreadsheet(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                object parsed = ToObject(doc.RootElement);
                List<object> rows = parsed as List<object>;
                return rows ?? new List<object> { parsed };
            }
        }

        private static object ToObject(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        dict[p.Name] = ToObject(p.Value);
                    }
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        list.Add(ToObject(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return e.GetString();
                case JsonValueKind.Number:
                    long l;
                    return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }
    }
}
