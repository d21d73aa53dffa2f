/*
 * Colour entry read from JSON: a numeric colour code with an internal description and a commercial
 * description.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CorLetraSantoDTO
    {
        [JsonProperty("codigoCor")]
        public int CódigoCor { get; set; }
        [JsonProperty("descricao")]
        public string Descrição { get; set; }
        [JsonProperty("descricaoComercial")]
        public string DescriçãoComercial { get; set; }
    }
}
