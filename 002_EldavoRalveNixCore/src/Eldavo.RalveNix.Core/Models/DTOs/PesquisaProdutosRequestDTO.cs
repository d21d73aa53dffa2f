/*
 * Request body for a product text search, serialized under the JSON keys keyWords, numeroPagina
 * and quantidadePorPagina.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class PesquisaProdutosRequestDTO
    {
        /// <summary>
        /// Page and page size default to 0 when omitted. The search text can only be set here,
        /// because TextoPesquisa has no setter.
        /// </summary>
        public PesquisaProdutosRequestDTO(string textoPesquisa, int página = 0, int quantidadePorPágina = 0)
        {
            TextoPesquisa = textoPesquisa;
            Pagina = página;
            QuantidadePorPagina = quantidadePorPágina;
        }

        [JsonProperty("keyWords")]
        public string TextoPesquisa { get; }

        [JsonProperty("numeroPagina")]
        public int Pagina { get; set; }

        [JsonProperty("quantidadePorPagina")]
        public int QuantidadePorPagina { get; set; }

    }
}
