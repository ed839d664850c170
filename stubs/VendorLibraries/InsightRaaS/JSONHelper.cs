// Stand-in for the rendering service's client library (InsightRaaS.JSONHelper): JSON text of the render
// request objects (Newtonsoft.Json; [DataContract] types keep their [DataMember] names).
using Newtonsoft.Json;

namespace InsightRaaS
{
    public static class JSONHelper
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson<T>(T obj)
        {
            return JsonConvert.SerializeObject(obj, Settings);
        }

        /// <summary>Fills obj from the JSON text and returns it.</summary>
        public static T FromJson<T>(T obj, string json)
        {
            JsonConvert.PopulateObject(json, obj, Settings);
            return obj;
        }
    }
}
