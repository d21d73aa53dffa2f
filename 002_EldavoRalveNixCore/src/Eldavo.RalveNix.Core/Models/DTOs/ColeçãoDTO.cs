/*
 * Collection entry read from JSON: a campaign code, a description and an active flag.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ColeçãoDTO
    {
        [JsonProperty("codigoCampanha")]
        public int CódigoCampanha { get; set; }
        [JsonProperty("descricao")]
        public string Descrição { get; set; }
        public bool Ativo { get; set; }
    }
}
