/*
 * Tracks how much of one product a user holds, keyed by the full product code in table
 * MinhaMaletaProduto. Each stock method sets Ativo and QuantidadeProduto and then calls
 * AtualizarDadosDeSincronização, which flags the row as pending sync and stamps the UTC time. A
 * quantity that reaches zero goes through Inativar, which clears Ativo and sets the quantity to 0
 * together.
 */
using Eldavo.RalveNix.Core.Utils;
using System;
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table(nameof(MinhaMaletaProduto))]
    public class MinhaMaletaProduto : IEntidadeSincronizável, IEntidadeComUsuário
    {
        public MinhaMaletaProduto()
        {

        }

        public bool Ativo { get; set; } = true;

        [PrimaryKey, Indexed, NotNull]
        public string CodigoProdutoCompleto { get; set; }
        [Column("IdUsuario"), NotNull]
        public string IdUsuário { get; set; }
        [Indexed, NotNull]
        public long IdProduto { get; set; }

        /// <summary>
        /// Takes the first six decimal digits of IdProduto, or the whole number when it is shorter.
        /// For example, 12345607 gives 123456 and 4321 gives 4321.
        /// </summary>
        [Ignore]
        public int CódigoProduto
        {
            get
            {
                return int.Parse(IdProduto.ToString().Length >= 6 ? IdProduto.ToString().Substring(0, 6) : IdProduto.ToString());
            }
        }

        [NotNull, Column("QuantidadeProduto")]
        public int QuantidadeProduto { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }

        public MinhaMaletaProduto(long idProduto, string codigoProdutoCompleto, int quantidadeProduto, string idUsuario) : this()
        {
            IdProduto = idProduto;
            CodigoProdutoCompleto = codigoProdutoCompleto;
            QuantidadeProduto = quantidadeProduto;
            IdUsuário = idUsuario;

            AtualizarDadosDeSincronização();
        }

        /// <summary>
        /// Every mutator ends here, so any stock change marks the row for upload and refreshes its
        /// timestamp.
        /// </summary>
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
        /// Reactivates the row with the given quantity and skips the zero check that
        /// AtualizarEstoqueMaleta does.
        /// </summary>
        internal void RetornarProdutoMaleta(int quantidadeProduto)
        {
            Ativo = true;
            QuantidadeProduto = quantidadeProduto;
            AtualizarDadosDeSincronização();
        }

        /// <summary>
        /// A zero quantity routes to Inativar and returns early. Any other value reactivates the
        /// row and stores that value.
        /// </summary>
        internal void AtualizarEstoqueMaleta(int quantidadeProduto)
        {
            if (quantidadeProduto == 0)
            {
                Inativar();
                return;
            }
            Ativo = true;

            QuantidadeProduto = quantidadeProduto;
            AtualizarDadosDeSincronização();
        }

        /// <summary>
        /// Only an exact zero result inactivates the row. For example, quantity 5 minus 5 calls
        /// Inativar and leaves 0, while 5 minus 2 leaves 3 and an active row.
        /// </summary>
        internal void DiminuirEstoqueMaleta(int quantidadeADiminuir)
        {
            if (QuantidadeProduto - quantidadeADiminuir == 0)
            {
                Inativar();
                return;
            }
            Ativo = true;

            QuantidadeProduto -= quantidadeADiminuir;
            AtualizarDadosDeSincronização();
        }
    }
}
