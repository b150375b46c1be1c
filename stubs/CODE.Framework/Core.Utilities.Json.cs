// Stand-in for CODE.Framework.Core.Utilities.JsonHelper: REST JSON through Newtonsoft.Json.
using Newtonsoft.Json;

namespace CODE.Framework.Core.Utilities
{
    public static class JsonHelper
    {
        public static string SerializeToRestJson(object value) => JsonConvert.SerializeObject(value);

        public static T DeserializeFromRestJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
