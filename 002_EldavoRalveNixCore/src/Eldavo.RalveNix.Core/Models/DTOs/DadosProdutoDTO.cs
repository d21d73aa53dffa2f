/*
 * One page of products from a paged query: the products, the page number, the total item count and
 * the page size.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class DadosProdutoDTO
    {
        public List<ProdutoDTO> Produtos { get; set; }
        [JsonProperty("pagina")]
        public int Página { get; set; }
        [JsonProperty("totalItems")]
        public int TotalItens { get; set; }
        [JsonProperty("quantidadeItensPorPagina")]
        public int QuantidadeItensPorPágina { get; set; }
        public DadosProdutoDTO()
        {
            // Starts with an empty list, so Produtos is not null unless a caller or a JSON null
            // replaces it.
            Produtos = new List<ProdutoDTO>();
        }
    }
}
