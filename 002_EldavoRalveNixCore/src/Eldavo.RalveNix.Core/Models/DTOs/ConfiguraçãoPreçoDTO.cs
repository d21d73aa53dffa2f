/*
 * Price adjustment rule with current and previous value and percentage, an adjustment date and an
 * optional group and family. It also carries an active flag, a row version and a pending-sync
 * flag.
 */
using Newtonsoft.Json;
using System;

namespace Eldavo.RalveNix.Core.Models.DTOs
{
    public class ConfiguraçãoPreçoDTO
    {
        public int Id { get; set; }
        public decimal ValorReajuste { get; set; }
        public decimal PercentualReajuste { get; set; }
        /// <summary>
        /// The previous value and percentage sit beside the current ones, so a single record holds
        /// both sides of a change.
        /// </summary>
        public decimal ValorAnterior { get; set; }
        public decimal PercentualAnterior { get; set; }
        public DateTime DataReajuste { get; set; }
        /// <summary>
        /// Both codes are nullable, so a rule can be tied to a group, a family, both or neither.
        /// </summary>
        public int? CodigoGrupo { get; set; }
        public int? CodigoFamilia { get; set; }
        public bool Ativo { get; set; }
        public string RowVersion { get; set; }
        [JsonProperty("sincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        [JsonProperty("dataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
    }
}
