/*
 * Related-product reference holding only its code, under the JSON key codigoProduto.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutoRelacionadoDTO
    {
        [JsonProperty("codigoProduto")]
        public long CódigoProduto { get; set; }
    }
}
