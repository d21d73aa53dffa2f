/*
 * Envelope for stock detail responses: success flag and per-product stock entries under "data".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class DetalhesEstoqueResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }
        [JsonProperty("data")]
        public List<EstoqueDistribuidorDTO> Dados { get; set; }
    }
}
