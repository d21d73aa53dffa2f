/*
 * Holds a user's promotion for a product code and optional color, stored in ProdutoPromocao with
 * sync fields. The discount can be in reais, in percent, or both. AplicarPromoção turns a price
 * into the promoted price, and TentarPreencherId assigns a key only when none is set.
 */
using Eldavo.RalveNix.Core.Utils;
using System;
using SQLite;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ProdutoPromocao")]
    public class ProdutoPromoção : IEntidadeSincronizável, IEntidadeComUsuário
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Column("CodigoProduto"), Indexed, NotNull]
        public int CódigoProduto { get; set; }

        [Column("CodigoCor")]
        public int? CódigoCor { get; set; }

        [Column("IdUsuario")]
        public string IdUsuário { get; set; }

        [Column("DescontoEmPercentual")]
        public decimal DescontoEmPercentual { get; set; }

        [Column("DescontoEmReais")]
        public decimal DescontoEmReais { get; set; }

        [Column("Ativo")]
        public bool Ativo { get; set; }

        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        public string RowVersion { get; set; }

        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }

        /// <summary>
        /// Subtracts the reais discount first, then takes the percentage of the original price, not
        /// of the reduced one. For example, 100 with 10 reais and 20 percent gives 100 - 10 - 20 =
        /// 70. The result is not clamped, and a null price returns null.
        /// </summary>
        public decimal? AplicarPromoção(decimal? preçoOriginal)
        {
            decimal? valorModificado = preçoOriginal;

            if (preçoOriginal.HasValue)
            {
                if (DescontoEmReais > 0)
                {
                    valorModificado = preçoOriginal.Value - DescontoEmReais;
                }

                if (DescontoEmPercentual > 0)
                {
                    valorModificado = valorModificado - (preçoOriginal.Value * (DescontoEmPercentual / 100));
                }

                return valorModificado;
            }
            else
            {
                return preçoOriginal;
            }
        }

        /// <summary>
        /// Keeps an existing Id, so calling this again, or on a loaded row, does not change the
        /// key.
        /// </summary>
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
            {
                Id = GuidCombGenerator.Generate();
            }
        }
    }
}
