/*
 * Links one product to a custom catalogue through IdCatálogoPersonalizado. The product is
 * identified twice: by a long IdProduto and by an int product code with an optional colour.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class CatálogoPersonalizadoProdutoDTO
    {
        public Guid Id { get; set; }
        public long IdProduto { get; set; }
        [JsonProperty("idCatalogoPersonalizado")]
        public Guid IdCatálogoPersonalizado { get; set; }
        [JsonProperty("codigoProduto")]
        public int CódigoProduto { get; set; }
        [JsonProperty("codigoCor")]
        public int? CódigoCor { get; set; }
        public bool Ativo { get; set; }
        /// <summary>
        /// The blank line below does not detach this attribute: it still applies to
        /// DataÚltimaAtualização.
        /// </summary>
        [JsonProperty("dataUltimaAtualizacao")]

        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }
    }
}
