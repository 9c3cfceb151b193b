/*
 * Wraps Newtonsoft Json.NET calls, turning an object into indented or single-line JSON and parsing
 * JSON text back into the requested type.
 */
namespace RendaDex.Media.Serialization
{
    using Newtonsoft.Json;

    public static class JsonHelper
    {
        public static string SerializeObject(object obj, bool indented)
        {
            return JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
        }

        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
