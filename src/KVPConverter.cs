using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Relativity.RSMF
{
    /// <summary>
    /// Writes a string dictionary as an array of name/value objects instead of a JSON object.
    /// </summary>
    internal class KVPConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Dictionary<string, string>));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // This converter does not handle reading from an rsmf file.
            // In such cases, use another mechanism for converting this to Dictionary<string,string>
            throw new NotSupportedException("Reading custom fields is not supported by this converter.");
        }

        /// <summary>
        /// Keys are written in the dictionary's enumeration order.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Converts Dictionary<string,string> into a JSON array of objects like:
            //"custom" : [
            //          { name="field-1", value="data for field1"},
            //          { name="field-2", value="data for field2"}
            //           ]
            Dictionary<string, string> dictKVP = (Dictionary<string, string>)value;
            writer.WriteStartArray();
            foreach(var key in dictKVP.Keys)
            {
                // Start the frame
                writer.WriteStartObject();
                // First property is the name
                writer.WritePropertyName("name");
                writer.WriteValue(key);
                // Second property is the value
                writer.WritePropertyName("value");
                writer.WriteValue(dictKVP[key]);
                // Done with this frame
                writer.WriteEndObject();
            }
            // Done writing
            writer.WriteEndArray();
            // Flushes the writer after every custom array.
            writer.Flush();
        }
    }
}
