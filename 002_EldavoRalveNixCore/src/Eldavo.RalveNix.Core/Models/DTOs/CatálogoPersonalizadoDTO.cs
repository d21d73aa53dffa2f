/*
 * Holds a custom catalogue exchanged as JSON. Accented property names are mapped to their ASCII
 * JSON keys, and the creation and last-update dates are kept as different types.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CatálogoPersonalizadoDTO
    {
        public Guid Id { get; set; }
        [JsonProperty("titulo")]
        public string Título { get; set; }
        [JsonProperty("dataCriacao")]
        public DateTime DataDeCriação { get; set; }
        /// <summary>
        /// Defaults to true, so a payload without this field deserializes as an active catalogue.
        /// </summary>
        public bool Ativo { get; set; } = true;
        /// <summary>
        /// DateTimeOffset keeps the offset, unlike the plain DateTime used for the creation date
        /// above.
        /// </summary>
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }

        public CatálogoPersonalizadoDTO()
        {
        }
    }
}
