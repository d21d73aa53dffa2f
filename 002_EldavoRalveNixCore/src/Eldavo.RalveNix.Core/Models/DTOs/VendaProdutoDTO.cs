/*
 * Product line of a sale, linked by IdVenda; accented and code properties take camel-case,
 * accent-free JSON keys, while Tamanho, Quantidade and ValorProduto bind by name.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class VendaProdutoDTO
    {
        public Guid Id { get; set; }
        public Guid IdVenda { get; set; }
        [JsonProperty("codigoProduto")]
        public int CódigoProduto { get; set; }
        [JsonProperty("catalogo")]
        public bool Catálogo { get; set; }
        [JsonProperty("codigoCampanha")]
        public int? CódigoCampanha { get; set; }
        [JsonProperty("codigoCor")]
        public int? CódigoCor { get; set; }
        public int? Tamanho { get; set; }
        [JsonProperty("tituloProduto")]
        public string TítuloProduto { get; set; }
        public int Quantidade { get; set; }
        public decimal ValorProduto { get; set; }
        public string RowVersion { get; set; }
        /// <summary>
        /// Unlike the other sale DTOs, this date is not nullable, so a missing value leaves
        /// default(DateTimeOffset).
        /// </summary>
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
    }
}
