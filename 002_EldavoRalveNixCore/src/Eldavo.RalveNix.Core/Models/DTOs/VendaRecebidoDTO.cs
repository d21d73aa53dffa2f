/*
 * Payment received against a sale; IdParcela is nullable, so a receipt need not point at an
 * installment, and DataInclusão and DataÚltimaAtualização take accent-free JSON keys.
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class VendaRecebidoDTO
    {
        public Guid Id { get; set; }
        public Guid? IdParcela { get; set; }
        public Guid IdVenda { get; set; }
        public DateTimeOffset DataRecebido { get; set; }
        public decimal ValorRecebido { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public bool Ativo { get; set; }
        [JsonProperty("dataInclusao")]
        public DateTimeOffset DataInclusão { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset? DataÚltimaAtualização { get; set; }
    }
}
