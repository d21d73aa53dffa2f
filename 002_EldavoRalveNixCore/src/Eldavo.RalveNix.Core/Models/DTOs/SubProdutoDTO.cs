/*
 * Subproduct JSON: "codigoSubproduto" fills the numeric code and "subProduto" the full code
 * string, while the other two properties bind by name.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class SubProdutoDTO
    {
        [JsonProperty("codigoSubproduto")]
        public long CódigoSubproduto { get; set; }

        [JsonProperty("subProduto")]
        public string CódigoCompletoSubProduto { get; set; }

        public long Tamanho { get; set; }

        [JsonProperty("descricaoCorComercial")]
        public string DescricaoCorComercial { get; set; }
    }
}
