/*
 * Per-product discount, optionally for one color, given in reais and in percent, owned by a user
 * and tracked for sync. AplicarConfiguraçãoPreço turns an original price into the discounted one.
 * Inativar marks the row pending and zeroes both discounts, so an inactive row applies no
 * discount.
 */
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("ConfiguracaoPrecoProdutos")]
    public class ConfiguraçãoPreçoProduto : IEntidadeSincronizável, IEntidadeComUsuário
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [NotNull, Indexed, Column("CodigoProduto")]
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

        public decimal? AplicarConfiguraçãoPreço(decimal? preçoOriginal)
        {
            decimal? preçoComDesconto = preçoOriginal;

            // A null price is returned unchanged.
            if (preçoOriginal != null)
            {
                // Zero or negative discount values are skipped by these checks.
                if (this.DescontoEmReais > 0)
                {
                    preçoComDesconto = preçoOriginal.Value - this.DescontoEmReais;
                }

                // The percentage is taken from the original price, not from the price after the
                // reais discount: 100 with 10 reais and 20 percent gives 100 - 10 - 20 = 70.
                if (this.DescontoEmPercentual > 0)
                {
                    var valorAbatido = preçoOriginal.Value * (this.DescontoEmPercentual / 100);
                    preçoComDesconto -= valorAbatido;
                }

                return preçoComDesconto;
            }
            else
            {
                return preçoOriginal;
            }
        }   
        
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
            {
                Id = GuidCombGenerator.Generate();
            }
        }
        
        public void AtualizarDadosDaSincronização()
        {
            SincronizaçãoPendente = true;
            // Local time with its offset, as in ConfiguraçãoPreço.
            DataÚltimaAtualização = DateTimeOffset.Now;
        }
        
        public void Inativar()
        {
            AtualizarDadosDaSincronização();
            DescontoEmReais = 0;
            DescontoEmPercentual = 0;
            Ativo = false;
        }
    }
}
