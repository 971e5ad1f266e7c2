// Stand-in for Unity IAP's MiniJson (UnityEngine.Purchasing.MiniJson): JsonDecode hands the text on to
// System.Text.Json and answers as MiniJson does: Dictionary<string, object> for an object,
// List<object> for an array, string, long or double, bool, null; null for text that is not JSON.
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    public static class MiniJson
    {
        public static object JsonDecode(string json)
        {
            if (json == null) return null;
            try
            {
                using (var document = JsonDocument.Parse(json))
                {
                    return Value(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Value(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var map = new Dictionary<string, object>();
                    foreach (var property in element.EnumerateObject()) map[property.Name] = Value(property.Value);
                    return map;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in element.EnumerateArray()) list.Add(Value(item));
                    return list;
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    return element.TryGetInt64(out whole) ? (object)whole : element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
