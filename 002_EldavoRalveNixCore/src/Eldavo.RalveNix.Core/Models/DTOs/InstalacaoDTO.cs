/*
 * Installation record with an int id, the user's Guid and the inclusion date. Its JSON keys are
 * pinned to the property names.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class InstalacaoDTO
    {
        /// <summary>
        /// The explicit name keeps "Id" as the key even if a naming strategy would change it.
        /// </summary>
        [JsonProperty("Id")]
        public int Id { get; set; }
        [JsonProperty("IdUsuario")]
        public Guid IdUsuario { get; set; }
        [JsonProperty("DataInclusao")]
        public DateTime DataInclusao { get; set; }
    }
}
