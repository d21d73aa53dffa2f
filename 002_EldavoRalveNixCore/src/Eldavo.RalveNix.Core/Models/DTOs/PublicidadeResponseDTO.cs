/*
 * Response envelope with a success flag and the advertisement list under data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PublicidadeResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }

        [JsonProperty("data")]
        public List<PublicidadeDTO> Dados { get; set; }
    }
}
