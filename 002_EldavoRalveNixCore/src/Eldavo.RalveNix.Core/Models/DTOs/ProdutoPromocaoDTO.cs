/*
 * Per-product promotion record with percent and amount discounts, an active flag and a RowVersion
 * string. Only the code and last-update fields carry explicit JSON keys; the rest use their C#
 * names.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ProdutoPromoçãoDTO
    {
        public Guid Id { get; set; }
        public string IdUsuário { get; set; }

        [JsonProperty("codigoProduto")]
        public int CódigoProduto { get; set; }

        [JsonProperty("codigoCor")]
        public int? CódigoCor { get; set; }


        public decimal DescontoEmPercentual { get; set; }
        public decimal DescontoEmReais { get; set; }
        public bool Ativo { get; set; }

        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        public string RowVersion { get; set; }
    }
}
