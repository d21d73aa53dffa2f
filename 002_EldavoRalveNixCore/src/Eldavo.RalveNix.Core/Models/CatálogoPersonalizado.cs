/*
 * Persists a user-owned custom catalog row in SQLite and tracks local edits for synchronization.
 * Callers run TentarPreencherId before the first insert, then AtualizarDadosDeSincronização after
 * each change that should be pushed, either directly or through Inativar. Inativar is a soft
 * delete: the row stays and only Ativo turns false.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("CatalogosPersonalizados")]
    public class CatálogoPersonalizado : IEntidadeSincronizável, IEntidadeComUsuário
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [NotNull, Column("Titulo")]
        public string Título { get; set; }

        public bool Ativo { get; set; } = true;

        [Column("DataCriacao")]
        public DateTime DataDeCriação { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        public string RowVersion { get; set; }

        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        
        [NotNull]
        [Column("IdUsuario")]
        public string IdUsuário { get; set; }
        
        /// <summary>
        /// Assigns a new identifier only while Id is still Guid.Empty, so calling it again on a
        /// saved row keeps its key.
        /// </summary>
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
            {
                Id = GuidCombGenerator.Generate();
            }
        }
        
        public void AtualizarDadosDeSincronização()
        {
            SincronizaçãoPendente = true;
            DataÚltimaAtualização = DateTimeOffset.UtcNow;
        }
        
        public void Inativar()
        {
            Ativo = false;
            AtualizarDadosDeSincronização();
        }
    }
}
