/*
 * Receivable of an installment, keyed by IdParcela with no Id of its own; the value and number use
 * the accent-free keys "valorRecebivel" and "numeroRecebivel".
 */
using Newtonsoft.Json;
using Eldavo.RalveNix.Core.Models.Enums;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class VendaRecebívelDTO
    {
        public Guid IdParcela { get; set; }
        public DateTimeOffset DataRecebimento { get; set; }
        [JsonProperty("valorRecebivel")]
        public decimal ValorRecebível { get; set; }
        [JsonProperty("numeroRecebivel")]
        public int NúmeroRecebível { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }
        public bool Ativo { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset? DataÚltimaAtualização { get; set; }
    }
}
