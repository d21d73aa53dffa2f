/*
 * A product line of a sale, holding catalogue, campaign, colour and size codes, a title, a
 * quantity and a unit price, plus the sync fields. Its line total is computed and not stored.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("VendaProdutos")]
    public class VendaProduto : IEntidadeSincronizável
    {
        public VendaProduto()
        {
            // New lines start with no pending sync until something flags them.
            SincronizaçãoPendente = false;
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        [Indexed]
        [NotNull]
        public Guid IdVenda { get; set; }
        [Column("CodigoProduto"), NotNull]
        public int CódigoProduto { get; set; }
        [Column("Catalogo")]
        public bool Catálogo { get; set; }
        [Column("CodigoCampanha")]
        public int? CódigoCampanha { get; set; }
        [Column("CodigoCor")]
        public int? CódigoCor { get; set; }
        public int? Tamanho { get; set; }
        [Column("TituloProduto"), NotNull]
        public string TítuloProduto { get; set; }
        [NotNull]
        public int Quantidade { get; set; }
        [NotNull]
        public decimal ValorProduto { get; set; }

        #region Propriedades de Sincronização

        public string RowVersion { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        #endregion

        #region Métodos

        /// <summary>
        /// Keeps an existing Id and only generates one when it is empty.
        /// </summary>
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
                Id = GuidCombGenerator.Generate();
        }

        /// <summary>
        /// Unit price times quantity, excluded from the table mapping; for example, 3 units at
        /// 19.90 give 59.70. Zero or negative quantities pass through unchanged.
        /// </summary>
        [Ignore]
        public decimal ValorTotal => ValorProduto * Quantidade;

        #endregion
    }
}
