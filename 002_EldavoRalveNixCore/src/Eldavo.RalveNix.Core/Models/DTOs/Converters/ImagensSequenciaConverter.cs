/*
 * Converts between a JSON array of integers and a comma-separated string: reading joins the array
 * into text, and writing splits the text back into an integer array. Null passes through unchanged
 * in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs.Converters
{
    public class ImagensSequenciaConverter : JsonConverter
    {
        /// <summary>
        /// Shared instance; the converter keeps no state between calls.
        /// </summary>
        public static readonly ImagensSequenciaConverter Singleton = new ImagensSequenciaConverter();

        public override bool CanConvert(System.Type t)
        {
            return t == typeof(List<int>) || t == typeof(List<int>);
        }

        public override object ReadJson(JsonReader reader, System.Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var value = serializer.Deserialize<List<int>>(reader);

            if (value != null)
            {
                // Example: [3,1,2] becomes "3,1,2", and an empty array becomes an empty string.
                return string.Join(",", value);

            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            string value = (string)untypedValue;
            // Empty entries are dropped, so "1,,2" writes [1,2]; int.Parse throws on any
            // non-numeric piece or on a value outside int range.
            var splited = value.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            serializer.Serialize(writer, splited.Select(x => int.Parse(x)));
        }
    }
}
