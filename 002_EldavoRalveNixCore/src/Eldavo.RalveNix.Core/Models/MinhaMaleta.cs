/*
 * Stores a user's quantity of one product, identified by IdProduto and CódigoSubproduto, as a
 * SQLite row with soft delete and sync tracking. State changes go through Inativar,
 * RetornarProdutoMaleta and AtualizarEstoqueMaleta, and each marks the row pending with a fresh
 * UTC timestamp. Deactivation also zeroes the quantity, so an inactive row holds no units.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("MinhaMaleta")]
    public class MinhaMaleta : IEntidadeSincronizável, IEntidadeComUsuário
    {
        public bool Ativo { get; set; } = true;

        public MinhaMaleta() { }

        /// <summary>
        /// Builds a ready-to-insert row: it assigns a new Id and marks it pending. The property
        /// initializer has already set Ativo to true, and the quantity is not checked.
        /// </summary>
        public MinhaMaleta(long idProduto, string codigoProdutoCompleto, int quantidadeProduto, string idUsuario)
            : this()
        {
            IdProduto = idProduto;
            CódigoSubproduto = codigoProdutoCompleto;
            QuantidadeProduto = quantidadeProduto;
            IdUsuário = idUsuario;
            TentarPreencherId();
            AtualizarDadosDeSincronização();
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [NotNull]
        [Column("IdUsuario")]
        public string IdUsuário { get; set; }

        [NotNull, Indexed]
        public string CódigoSubproduto { get; set; }

        [NotNull, Indexed]
        public long IdProduto { get; set; }

        [NotNull]
        [Column("QuantidadeProduto")]
        public int QuantidadeProduto { get; set; }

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

        public void Inativar()
        {
            Ativo = false;
            QuantidadeProduto = 0;
            AtualizarDadosDeSincronização();
        }

        /// <summary>
        /// Reactivates with the given quantity without the zero check of AtualizarEstoqueMaleta, so
        /// passing 0 leaves an active row with no units.
        /// </summary>
        internal void RetornarProdutoMaleta(int quantidadeProduto)
        {
            Ativo = true;
            QuantidadeProduto = quantidadeProduto;
            AtualizarDadosDeSincronização();
        }

        /// <summary>
        /// A quantity of 0 deactivates the row through Inativar; any other value, including a
        /// negative one, reactivates it with that quantity.
        /// </summary>
        internal void AtualizarEstoqueMaleta(int quantidadeProduto)
        {
            if (quantidadeProduto == 0)
            {
                Inativar();
            }
            else
            {
                Ativo = true;
                QuantidadeProduto = quantidadeProduto;
                AtualizarDadosDeSincronização();
            }
        }
    }
}
