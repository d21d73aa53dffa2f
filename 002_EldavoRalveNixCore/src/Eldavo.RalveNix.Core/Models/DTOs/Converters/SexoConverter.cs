/*
 * Holds shared JSON settings and a converter between single-letter codes and Sexo values. Reading
 * maps "F", "M" and "U" to Feminino, Masculino and Unissex and any other string to Inválido;
 * writing maps the three back.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs.Converters
{
    public static class ProdutoCatalogoConverter
    {
        /// <summary>
        /// Keys such as $type and $id are treated as ordinary data, date-like strings are not
        /// parsed into dates, DateTime values are handled as UTC, null values are skipped, and
        /// SexoConverter handles Sexo members.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            Converters =
            {
                SexoConverter.Singleton,
            },
            NullValueHandling = NullValueHandling.Ignore
        };
    }

    public class SexoConverter : JsonConverter
    {
        public static readonly SexoConverter Singleton = new SexoConverter();

        /// <summary>
        /// Covers both Sexo and Sexo? members.
        /// </summary>
        public override bool CanConvert(Type t) => t == typeof(Sexo) || t == typeof(Sexo?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var value = serializer.Deserialize<string>(reader);
            switch (value)
            {
                case "F":
                    return Sexo.Feminino;
                case "M":
                    return Sexo.Masculino;
                case "U":
                    return Sexo.Unissex;
            }
            // Unknown codes such as "X" become Inválido; writing has no code for Inválido, so such
            // a value writes back as null.
            return Sexo.Inválido;
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            var value = (Sexo)untypedValue;
            switch (value)
            {
                case Sexo.Feminino:
                    serializer.Serialize(writer, "F");
                    return;
                case Sexo.Masculino:
                    serializer.Serialize(writer, "M");
                    return;
                case Sexo.Unissex:
                    serializer.Serialize(writer, "U");
                    return;
            }
            serializer.Serialize(writer, null);
        }
    }
}
