/*
 * Request body for creating a custom catalogue: a title, its products and an optional price
 * adjustment. The adjustment is given either as a fixed value or as a percentage. The constructor
 * is the only public way to set the title and the products, because their setters are private.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CatálogoPersonalizadoRequestDTO
    {
        [JsonProperty("titulo")]
        public string Título { get; private set; }
        [JsonProperty("valorReajuste")]
        public decimal? ValorReajuste { get; set; }
        [JsonProperty("percentualReajuste")]
        public decimal? PercentualReajuste { get; set; }
        /// <summary>
        /// Has no JsonProperty, so its JSON name comes from the serializer's naming settings and
        /// not from an explicit key.
        /// </summary>
        public IEnumerable<CatálogoPersonalizadoProdutoCompartilhadoDTO> Produtos { get; private set; }

        public CatálogoPersonalizadoRequestDTO(string título,
                                                IEnumerable<CatálogoPersonalizadoProdutoCompartilhadoDTO> produtos,
                                                decimal? valorReajuste,
                                                decimal? percentualReajuste)
        {
            // No validation is done: null title, null products and both adjustments null or both
            // set are all stored as given.
            Título = título;
            Produtos = produtos;
            ValorReajuste = valorReajuste;
            PercentualReajuste = percentualReajuste;
        }
    }
}
