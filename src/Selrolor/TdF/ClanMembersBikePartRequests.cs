/*
 * Stores bike part requests from clan members and converts them to and from JSON. A
 * BikePartRequest is built either from market data or from saved data, and uses short keys, with
 * the ticks stored as a string and the flags stored as 1 or 0. ClanMembersBikePartRequests stores
 * each request under "rr_" plus its index. In string mode each request is nested as its own JSON
 * string; in object mode it is nested as a dictionary. Loading checks which form each entry has
 * and reads indices in order until the first one that is missing.
 */
using System.Collections;
using System.Collections.Generic;

namespace Selrolor.TdF
{
    public class BikePartRequest
    {
        public long timeRequested_ticks;
        public string askerID;
        public string askerName;
        public string bikePartName;
        public int ammountOfElementsRequested;
        public int costInSoftCurrency;
        public bool ended;
        public bool collected;

        /// <summary>
        /// asObject selects the dictionary path; otherwise _json is turned into a string and
        /// decoded as JSON text.
        /// </summary>
        public BikePartRequest(object _json, bool asObject)
        {
            if (asObject)
                LoadFromJSONObject(_json);
            else
                LoadFromJSON(_json.ToString());
        }

        /// <summary>
        /// Copies the label, element count and cost from the market data row. collected starts
        /// false until MarkAsCollected is called.
        /// </summary>
        public BikePartRequest(string _askerID, string _askerName, BikePartMarketData _bikePartData, long _timeRequested_ticks, bool _ended)
        {
            askerID = _askerID;
            askerName = _askerName;
            bikePartName = _bikePartData.bikePart_playliveLabel;
            ammountOfElementsRequested = _bikePartData.ammountOfElementsInRequest;
            costInSoftCurrency = _bikePartData.costOfRequest;
            timeRequested_ticks = _timeRequested_ticks;
            ended = _ended;
        }

        public void MarkAsCollected()
        {
            collected = true;
        }

        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Ticks are saved as a string and read back with long.Parse, so the full 64-bit value
        /// round-trips as text.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("trt", timeRequested_ticks.ToString());
            data.Add("askerID", askerID);
            data.Add("askerName", askerName);
            data.Add("bp", bikePartName);
            data.Add("aoer", ammountOfElementsRequested);
            data.Add("cisc", costInSoftCurrency);
            data.Add("e", ended ? 1 : 0);
            data.Add("c", collected ? 1 : 0);

            return data;
        }

        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    LoadFromJSONInternal(data);
                }
            }
        }

        /// <summary>
        /// Anything other than a Dictionary&lt;string, object&gt; is ignored and leaves the fields
        /// as they are.
        /// </summary>
        public void LoadFromJSONObject(object json)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> mdata = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(mdata));
            }
        }

        /// <summary>
        /// Only keys that are present are applied, so missing keys leave their fields at the
        /// current values. A value that is not a number makes the Parse call throw. A flag is true
        /// only when its value is exactly 1.
        /// </summary>
        void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (data.ContainsKey("trt"))
                {
                    timeRequested_ticks = long.Parse(data["trt"].ToString());
                }
                if (data.ContainsKey("askerID"))
                {
                    askerID = data["askerID"].ToString();
                }
                if (data.ContainsKey("askerName"))
                {
                    askerName = data["askerName"].ToString();
                }
                if (data.ContainsKey("bp"))
                {
                    bikePartName = data["bp"].ToString();
                }
                if (data.ContainsKey("aoer"))
                {
                    ammountOfElementsRequested = int.Parse(data["aoer"].ToString());
                }
                if (data.ContainsKey("cisc"))
                {
                    costInSoftCurrency = int.Parse(data["cisc"].ToString());
                }
                if (data.ContainsKey("e"))
                {
                    ended = int.Parse(data["e"].ToString()) == 1;
                }
                if (data.ContainsKey("c"))
                {
                    collected = int.Parse(data["c"].ToString()) == 1;
                }
            }

        }
    }

    public class ClanMembersBikePartRequests
    {
        public List<BikePartRequest> requests = null;

        public ClanMembersBikePartRequests()
        {
        }

        public string SaveToJSON()
        {
            return MiniJSON.JsonEncode(new Hashtable(SaveToJSONInternal(false)));
        }

        public Dictionary<string, object> SaveToJSONObject()
        {
            return SaveToJSONInternal(true);
        }

        /// <summary>
        /// Request i is stored under "rr_i". In string mode each request is a nested JSON string,
        /// which SaveToJSON then encodes again as text inside the outer object.
        /// </summary>
        public Dictionary<string, object> SaveToJSONInternal(bool asObject)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            if (requests != null)
            {
                for (int i = 0; i < requests.Count; i++)
                {
                    if (asObject)
                    {
                        data.Add("rr_" + i.ToString(), requests[i].SaveToJSONObject());
                    }
                    else
                    {
                        data.Add("rr_" + i.ToString(), requests[i].SaveToJSON());
                    }
                }
            }

            return data;
        }

        public void LoadFromJSON(string json)
        {
            if (json != null)
            {
                Hashtable data = (Hashtable)MiniJSON.JsonDecode(json);
                if (data != null)
                {
                    LoadFromJSONInternal(data);
                }
            }
        }

        public void LoadFromJSONObject(object json)
        {
            if (json != null && json is Dictionary<string, object>)
            {
                Dictionary<string, object> mdata = json as Dictionary<string, object>;
                LoadFromJSONInternal(new Hashtable(mdata));
            }
        }

        /// <summary>
        /// Clears the current requests before loading. It reads rr_0, rr_1 and so on until the
        /// first missing index, with at most 1000 requests, so a gap in the numbers drops every
        /// later entry.
        /// </summary>
        void LoadFromJSONInternal(Hashtable data)
        {
            if (data != null)
            {
                if (requests == null)
                {
                    requests = new List<BikePartRequest>();
                }
                requests.Clear();
                int maxRequestCount = 1000;
                for (int i = 0; i < maxRequestCount; i++)
                {
                    string requestID = "rr_" + i.ToString();
                    if (data.ContainsKey(requestID))
                    {
                        // A string value is decoded as JSON text; any other value goes to the
                        // object path, which reads only a Dictionary<string, object>.
                        if (data[requestID] is string)
                            requests.Add(new BikePartRequest(data[requestID] as string, false));
                        else
                            requests.Add(new BikePartRequest(data[requestID], true));
                    }
                    else
                    {
                        break;
                    }
                }

            }

        }
    }
}
