// Stand-in for Json.NETMF (the Micro Framework JSON library): Newtonsoft.Json parses, and the result is
// given in Json.NETMF's shapes: objects as Hashtable, arrays as ArrayList, whole numbers as long, other
// numbers as double, strings (dates too) as string, true/false as bool, null as null.
using System.Collections;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Json.NETMF
{
    public class JsonSerializer
    {
        public static object DeserializeString(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return Convert(JToken.ReadFrom(reader));
            }
        }

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var table = new Hashtable();
                    foreach (var property in ((JObject)token).Properties())
                        table[property.Name] = Convert(property.Value);
                    return table;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var item in (JArray)token)
                        list.Add(Convert(item));
                    return list;
                case JTokenType.Integer:
                    return token.Value<long>();
                case JTokenType.Float:
                    return token.Value<double>();
                case JTokenType.Boolean:
                    return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return token.Value<string>();
            }
        }
    }
}
