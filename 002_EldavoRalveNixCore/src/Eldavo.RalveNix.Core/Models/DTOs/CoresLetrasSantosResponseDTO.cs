/*
 * Concrete envelope for the colour list: success flag and CorLetraSantoDTO items under "data".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CoresLetrasSantosResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }
        [JsonProperty("data")]
        public List<CorLetraSantoDTO> Dados { get; set; }
    }
}
