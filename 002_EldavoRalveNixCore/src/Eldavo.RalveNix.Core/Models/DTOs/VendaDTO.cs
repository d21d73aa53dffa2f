/*
 * Sale as exchanged in JSON, carrying its client, dates, discounts, surcharge, total, payment
 * terms and installments; accented properties bind to accent-free keys, and the rest bind by name.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class VendaDTO
    {
        /// <summary>
        /// A new instance starts with an empty Parcelas list rather than null.
        /// </summary>
        public VendaDTO()
        {
            Parcelas = new List<VendaParcelaDTO>();
        }

        public Guid Id { get; set; }
        public string NomeCliente { get; set; }
        /// <summary>
        /// Nullable, so a sale may have no linked client id; NomeCliente is carried separately.
        /// </summary>
        public Guid? IdCliente { get; set; }
        public DateTimeOffset DataVenda { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal PercentualDesconto { get; set; }
        [JsonProperty("valorAcrescimo")]
        public decimal ValorAcréscimo { get; set; }
        public decimal ValorTotal { get; set; }
        public bool Ativo { get; set; }
        public TipoVendaEnum? TipoVenda { get; set; }
        public string IdVenda { get; set; }
        public int? QuantidadeProdutos { get; set; }
        public DateTimeOffset? DataCancelamento { get; set; }
        [JsonProperty("condicaoDePagamento")]
        public CondiçãoDePagamentoEnum CondiçãoDePagamento { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset? DataÚltimaAtualização { get; set; }
        public IEnumerable<VendaParcelaDTO> Parcelas { get; set; }
    }
}
