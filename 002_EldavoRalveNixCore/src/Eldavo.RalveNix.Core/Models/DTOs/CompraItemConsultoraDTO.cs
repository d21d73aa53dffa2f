/*
 * One purchased item: product code, quantity and unit price.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CompraItemConsultoraDTO
    {
        /// <summary>
        /// Typed as object, so the code is accepted whatever JSON type it arrives as; callers must
        /// check its runtime type before using it.
        /// </summary>
        [JsonProperty("fullProductId")]
        public object CódigoCompletoProduto { get; set; }
        [JsonProperty("quantity")]
        public int Quantidade { get; set; }
        [JsonProperty("unitPrice")]
        public decimal PreçoUnitário { get; set; }
    }
}
