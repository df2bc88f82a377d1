// Replacement for MiniJSON: hands parsing to Newtonsoft.Json and answers as MiniJSON does, with
// Dictionary<string, object>, List<object>, long, double, string, bool or null (also for bad text).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Utils.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            try
            {
                return json == null ? null : Convert(JToken.Parse(json));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JTokenType.Array: return token.Select(Convert).ToList();
                case JTokenType.Null: return null;
                default: return ((JValue)token).Value;
            }
        }
    }
}
