/*
 * Price adjustment rule tied to an optional group and family code, stored in SQLite with an
 * auto-incremented key and sync-pending tracking. Previous value and percentage fields sit beside
 * the current ones. SinalSelecionado is ignored by the mapper and lives only in memory.
 */
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ConfiguracaoPreco")]
    public class ConfiguraçãoPreço : IEntidadeSincronizável, IEntidadeComUsuário
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public decimal ValorReajuste { get; set; }

        public decimal PercentualReajuste { get; set; }

        public decimal ValorAnterior { get; set; }

        public decimal PercentualAnterior { get; set; }

        public int? CodigoGrupo { get; set; }

        public int? CodigoFamilia { get; set; }

        public bool Ativo { get; set; }

        public DateTime DataReajuste { get; set; }
        
        [Column("IdUsuario")]
        public string IdUsuário { get; set; }
        
        public string RowVersion { get; set; }
        
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        /// <summary>
        /// Guarda temporariamente a configuração do preço
        /// </summary>
        [Ignore]
        public string SinalSelecionado { get; set; }

        /// <summary>
        /// Applies the percentage first and then adds the fixed amount: 100 with 10 percent and 5
        /// gives 110 + 5 = 115. A null price yields null, because decimal? arithmetic carries the
        /// null through.
        /// </summary>
        public virtual decimal? AjustarPreço(decimal? valorOriginal)
        {
            var valorAjustado = valorOriginal * (1 + (this.PercentualReajuste / 100));
            var valorPlusSomado = this.ValorReajuste;
            return valorAjustado + valorPlusSomado;
        }

        public void AtualizarDadosDaSincronização()
        {
            SincronizaçãoPendente = true;
            // Stamps local time with its offset, not UtcNow as the Guid-keyed entities do.
            DataÚltimaAtualização = DateTimeOffset.Now;
        }
        
        public void Inativar()
        {
            Ativo = false;
            AtualizarDadosDaSincronização();
        }
    }
}
