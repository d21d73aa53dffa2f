/*
 * Holds one product entry of a shared custom catalogue. It has the base price, an optional
 * configured price, an optional colour code, a title and an image sequence string.
 */
using Newtonsoft.Json;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CatálogoPersonalizadoProdutoCompartilhadoDTO
    {
        [JsonProperty("codigoProduto")]
        public int CódigoProduto { get; set; }
        [JsonProperty("preco")]
        public decimal Preço { get; set; }
        /// <summary>
        /// Nullable, so "absent" can be told apart from a configured price of zero.
        /// </summary>
        [JsonProperty("precoComConfiguracao")]
        public decimal? PreçoComConfiguracão { get; set; }
        [JsonProperty("codigoCor")]
        public int? CódigoCor { get; set; }
        [JsonProperty("titulo")]
        public string Título { get; set; }
        /// <summary>
        /// The JSON key is singular while the property name is plural; the value is a single string
        /// and is not split here.
        /// </summary>
        [JsonProperty("imagemSequencia")]
        public string ImagensSequência { get; set; }
    }
}
