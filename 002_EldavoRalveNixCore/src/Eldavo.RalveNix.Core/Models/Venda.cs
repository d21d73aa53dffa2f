/*
 * Models a sale stored through SQLite-net, with its product lines, instalments and received
 * payments held in lists marked Ignore, so they are not columns of the Vendas table.
 * TentarPreencherId gives the sale a generated Id when it is empty and then copies that Id onto
 * children whose IdVenda is still empty, so it needs to run after children are added and before
 * they are saved. Inativar needs Recebidos loaded and an upfront payment condition before it
 * deactivates each receipt and the sale.
 */
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Models
{
    [Table("Vendas")]
    public class Venda : IEntidadeSincronizável, IEntidadeComUsuário
    {
        /// <summary>
        /// The lists start empty, so the methods that read or add to Produtos and Parcelas never
        /// meet null.
        /// </summary>
        public Venda()
        {
            Produtos = new List<VendaProduto>();
            Parcelas = new List<VendaParcela>();
            Recebidos = new List<VendaRecebido>();

            SincronizaçãoPendente = false;
        }

        [PrimaryKey]
        public Guid Id { get; set; }
        [NotNull, Column("IdUsuario")]
        public string IdUsuário { get; set; }
        public string NomeCliente { get; set; }
        public Guid? IdCliente { get; set; }
        [NotNull]
        public DateTimeOffset DataVenda { get; set; }
        public decimal ValorDesconto { get; set; }
        public decimal PercentualDesconto { get; set; }
        [Column("ValorAcrescimo")]
        public decimal ValorAcréscimo { get; set; }
        [NotNull]
        public decimal ValorTotal { get; set; }
        public bool Ativo { get; set; }
        [Column(nameof(TipoVenda))]
        public TipoVendaEnum? TipoVenda { get; set; }
        [Column(nameof(IdVenda))]
        public string IdVenda { get; set; }
        [Column(nameof(QuantidadeProdutos))]
        public int? QuantidadeProdutos { get; set; }
        public DateTimeOffset? DataCancelamento { get; set; }
        public CondiçãoDePagamentoEnum CondiçãoDePagamento { get; set; }
        public FormaDePagamentoEnum FormaDePagamento { get; set; }

        /// <summary>
        /// Sums each product's ValorTotal (price times quantity), with no discount or addition
        /// applied; for example, lines of 2 × 10 and 1 × 5 give 25.
        /// </summary>
        [Ignore]
        public decimal ValorTotalProdutos => Produtos.Sum(x => x.ValorTotal);

        [Ignore]
        public List<VendaProduto> Produtos { get; } 
        [Ignore]
        public List<VendaParcela> Parcelas { get; }     
        /// <summary>
        /// Unlike Produtos and Parcelas, this list has a setter, so callers can replace it or set
        /// it to null; Inativar checks for that.
        /// </summary>
        [Ignore]
        public List<VendaRecebido> Recebidos { get; set; }

        #region Propriedades de Sincronização

        public string RowVersion { get; set; }
        [Column("DataUltimaAtualizacao")]
        public DateTimeOffset DataÚltimaAtualização { get; set; }
        [Column("SincronizacaoPendente")]
        public bool SincronizaçãoPendente { get; set; }

        #endregion

        #region Métodos

        /// <summary>
        /// Only fills empty ids, so ids that are already set are kept; receipts in Recebidos are
        /// not touched.
        /// </summary>
        public void TentarPreencherId()
        {
            if (Id == Guid.Empty)
                Id = GuidCombGenerator.Generate();

            if (Produtos.Any())
            {
                foreach (var produto in Produtos)
                {
                    if (produto.IdVenda == Guid.Empty)
                        produto.IdVenda = Id;
                }
            }

            if (Parcelas.Any())
            {
                foreach (var parcela in Parcelas)
                {
                    if (parcela.IdVenda == Guid.Empty)
                        parcela.IdVenda = Id;
                }
            }
        }

        /// <summary>
        /// Sets the current Id as IdVenda on every incoming product, even when Id is still empty;
        /// TentarPreencherId later fills those empty ones. A null or empty sequence leaves Produtos
        /// as it was.
        /// </summary>
        public void AdicionarProdutos(IEnumerable<VendaProduto> produtosVenda)
        {
            if (produtosVenda != null && produtosVenda.Any())
            {
                foreach (var produtoVenda in produtosVenda)
                {
                    produtoVenda.IdVenda = Id;
                }

                Produtos.AddRange(produtosVenda);
            }
        }

        /// <summary>
        /// Replaces the list only when the new sequence has items; a null or empty sequence keeps
        /// the old products, so this method can't reduce them to zero.
        /// </summary>
        public void AtualizarProdutos(IEnumerable<VendaProduto> produtosVenda)
        {
            if (produtosVenda != null && produtosVenda.Any())
            {
                foreach (var produtoVenda in produtosVenda)
                {
                    produtoVenda.IdVenda = Id;
                }

                Produtos.Clear();
                Produtos.AddRange(produtosVenda);
            }
        }

        /// <summary>
        /// Follows the same replace-only-when-not-empty rule; LimparParcelas is the way to empty
        /// the list.
        /// </summary>
        public void AtualizarParcelas(IEnumerable<VendaParcela> parcelasVenda)
        {
            if (parcelasVenda != null && parcelasVenda.Any())
            {
                foreach (var parcela in parcelasVenda)
                {
                    parcela.IdVenda = Id;
                }

                Parcelas.Clear();
                Parcelas.AddRange(parcelasVenda);
            }
        }

        public void LimparParcelas()
        {
            Parcelas.Clear();
        }

        public bool PossuiRecebíveisAtivosComValorParcial()
        {
            return Parcelas.Any(x => x.PossuiRecebívelAtivoComValorParcial());
        }

        public bool PossuiRecebíveisAtivosComValorTotalOuMaior()
        {
            return Parcelas.Any(x => x.PossuiRecebíveisAtivosComValorTotalOuMaior());
        }

        /// <summary>
        /// Both checks run before any receipt changes, so a thrown exception leaves the sale and
        /// its receipts as they were.
        /// </summary>
        public virtual void Inativar()
        {
            if (RecebidosNãoForamCarregados())
            {
                throw new InvalidOperationException("Impossivel inativar uma venda sem que o recebido esteja carregado.");
            }

            if (CondiçãoDePagamento != CondiçãoDePagamentoEnum.ÀVista)
            {
                throw new InvalidOperationException("Impossivel inativar uma venda que não foi paga à vista.");
            }

            Recebidos.ForEach(recebido => recebido.Inativar());
            Ativo = false;
        }

        public virtual bool FoiPagaComLinkPagamento()
            => FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoCrédito ||
               FormaDePagamento == FormaDePagamentoEnum.LinkDePagamentoDébito;

        /// <summary>
        /// An empty list counts as not loaded, so an upfront sale with zero receipts can't be
        /// deactivated.
        /// </summary>
        private bool RecebidosNãoForamCarregados()
        {
            return (Recebidos == null || !Recebidos.Any());
        }

        #endregion
    }
}
