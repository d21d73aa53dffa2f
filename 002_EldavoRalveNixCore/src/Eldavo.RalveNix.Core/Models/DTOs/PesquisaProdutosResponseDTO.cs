/*
 * Response envelope for a product search: a success flag plus the DadosProdutoDTO payload under
 * data.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PesquisaProdutosResponseDTO
    {
        [JsonProperty("success")]
        public bool Sucesso { get; set; }

        [JsonProperty("data")]
        public DadosProdutoDTO Dados { get; set; }
    }

}
