/*
 * Response envelope for a product listing: a success flag plus a DadosProdutoDTO under data.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutosResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }

        [JsonProperty("data")]
        public DadosProdutoDTO Dados { get; set; }
    }

}
