// Stand-in for the Playlive SDK protocol serializer: the in-process server exchanges objects as JSON
// copies, so this only names the wire format the registry is configured with.
using System.Collections.Generic;

namespace Selrolor.Playlive.Protocol
{
    public interface IProtocolSerializer
    {
        string Serialize(object value);
        T Deserialize<T>(string text);
    }

    public class JSONProtocolSerializer : IProtocolSerializer
    {
        public string Serialize(object value) { return Server.PlainJson.Serialize(value); }
        public T Deserialize<T>(string text) { return Server.PlainJson.Deserialize<T>(text); }

        /// <summary>The JSON text as plain data (dictionaries, lists, strings, numbers, booleans).</summary>
        public object DeserializeSingle(string text) { return Server.PlainJson.Parse(text); }

        /// <summary>The elements of a JSON array (a single value gives a list of one).</summary>
        public IList<object> DeserializeMany(string text)
        {
            object parsed = Server.PlainJson.Parse(text);
            return parsed as List<object> ?? new List<object> { parsed };
        }
    }
}
