/*
 * Deserializes a UTF-8 JSON string into T with DataContractJsonSerializer, casting the result to
 * T; the byte stream is disposed once ReadObject returns.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace AlriVex
{
    public static class JSON
    {
        public static T ParseObject<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
