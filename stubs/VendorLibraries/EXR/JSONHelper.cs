// Working replacement for the vendor's EXR library (EXR.JSONHelper): JSON text of a data contract
// (the recorded analysis info written beside the model).
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace EXR
{
    public static class JSONHelper
    {
        /// <summary>Serializes obj with DataContractJsonSerializer (of obj's own type).</summary>
        public static string ToJson(object obj)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
