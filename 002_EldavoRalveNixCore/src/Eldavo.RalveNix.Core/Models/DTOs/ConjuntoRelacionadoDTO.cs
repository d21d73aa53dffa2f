/*
 * Related set entry holding only a product code.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ConjuntoRelacionadoDTO
    {
        /// <summary>
        /// A long code, unlike the int product codes in the other DTOs.
        /// </summary>
        [JsonProperty("codigoProduto")]
        public long CódigoProduto { get; set; }
    }
}
