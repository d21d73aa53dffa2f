/*
 * Product family read from JSON: family code and description, plus a flag for whether a price
 * configuration exists.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class FamíliaDTO
    {
        [JsonProperty("codigoFamilia")]
        public int CódigoFamília { get; set; }
        [JsonProperty("descricao")]
        public string Descrição { get; set; }
        /// <summary>
        /// Has no JsonProperty, so its JSON name follows the serializer's default naming.
        /// </summary>
        public bool TemConfigracaoDePreco { get; set; }
    }
}
