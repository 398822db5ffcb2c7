using Newtonsoft.Json.Linq;

namespace Utilties.Genral
{
    /// <summary>
    /// Builds the reply envelope { "Status": bool, "Message": string, "Data": obj } that every
    /// action and service answers with.
    /// </summary>
    public static class ObjectSerilization
    {
        /// <summary>
        /// The envelope with Data null.
        /// </summary>
        public static JObject GetSerilizedWithoutObject(string message, bool status)
        {
            return GetSerilizedObject(message, status, null);
        }

        /// <summary>
        /// The envelope carrying obj as Data.
        /// </summary>
        public static JObject GetSerilizedObject(string message, bool status, object obj)
        {
            return new JObject
            {
                ["Status"] = status,
                ["Message"] = message,
                ["Data"] = obj == null ? JValue.CreateNull() : JToken.FromObject(obj)
            };
        }
    }
}
