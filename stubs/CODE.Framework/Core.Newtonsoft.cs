// Stand-in for CODE.Framework.Core.Newtonsoft (JsonConvert, JsonSerializer, JsonTextWriter): hands on to Newtonsoft.Json.
using System.IO;

namespace CODE.Framework.Core.Newtonsoft
{
    public static class JsonConvert
    {
        public static T DeserializeObject<T>(string value) => global::Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
    }

    public class JsonTextWriter : global::Newtonsoft.Json.JsonTextWriter
    {
        public JsonTextWriter(TextWriter textWriter) : base(textWriter)
        {
        }
    }

    public class JsonSerializer
    {
        private readonly global::Newtonsoft.Json.JsonSerializer _serializer = global::Newtonsoft.Json.JsonSerializer.CreateDefault();

        public void Serialize(JsonTextWriter jsonWriter, object value) => _serializer.Serialize(jsonWriter, value);
    }
}
