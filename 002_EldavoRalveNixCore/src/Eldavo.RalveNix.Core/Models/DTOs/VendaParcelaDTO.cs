/*
 * One installment of a sale, linked by IdVenda, with its receipt date, amount, number and payment
 * form; NúmeroParcela and DataÚltimaAtualização take accent-free JSON keys.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class VendaParcelaDTO
    {
        public Guid Id { get; set; }
        public Guid IdVenda { get; set; }
        public DateTimeOffset DataRecebimento { get; set; }
        public decimal ValorParcela { get; set; }
        [JsonProperty("numeroParcela")]
        public int NúmeroParcela { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset? DataÚltimaAtualização { get; set; }
    }
}
