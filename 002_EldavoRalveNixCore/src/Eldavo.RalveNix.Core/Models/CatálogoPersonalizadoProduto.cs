/*
 * Links a product, optionally in one color, to a custom catalog through IdCatálogoPersonalizado,
 * with a soft-delete flag and sync tracking. The ConfiguraçãoPreço list is marked Ignore, so it is
 * filled in memory and never stored in this table.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("CatalogoPersonalizadoProdutos")]
    public class CatálogoPersonalizadoProduto : IEntidadeSincronizável
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public long IdProduto { get; set; }
        
        [Column("IdCatalogoPersonalizado")]
        public Guid IdCatálogoPersonalizado { get; set; }
        
        [Column("CodigoProduto"), NotNull]
        public int CódigoProduto { get; set; }

        public bool Ativo { get; set; } = true;
        
        [Column("CodigoCor")]
        public int? CódigoCor { get; set; }

        [Ignore]
        public List<ConfiguraçãoPreço> ConfiguraçãoPreço { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }

        public string RowVersion { get; set; }

        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        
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
        
        /// <summary>
        /// Only clears Ativo and leaves SincronizaçãoPendente and the timestamp as they were, so a
        /// caller that wants this change synced also calls AtualizarDadosDeSincronização.
        /// </summary>
        public void Inativar()
        {
            Ativo = false;
        }

        /// <summary>
        /// Packs product and color into one number: code 1234 with color 7 gives 123407, and a null
        /// color gives 123400. Codes stay distinct only while CódigoCor is 0 to 99, and the
        /// multiply runs in int before widening to long.
        /// </summary>
        public long GerarIdProdutoParaProdutoResumido()
        {
            int codCor = CódigoCor.GetValueOrDefault();
            return (CódigoProduto * 100) + codCor;
        }
    }
}
