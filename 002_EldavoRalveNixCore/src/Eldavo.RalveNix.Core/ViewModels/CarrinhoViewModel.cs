/*
 * Holds a sales cart's products, discounts, surcharge, customer and installment plan as bindable
 * state for a view. ValorOriginalVenda and ValorFinalVenda are recomputed on every read, so each
 * product method mutates Produtos and then raises change notices for both totals itself.
 * CalcularParcelas splits the final total into monthly installments, and RecalcularParcelas
 * re-spreads the total after some installments are edited. Both change the Parcelas list and its
 * items in place, so its setter raises no notice for them.
 */
using MvvmHelpers;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.ViewModels.Filtros;
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class CarrinhoViewModel : BindableBase
    {
        private ObservableRangeCollection<VendaProdutoViewModel> produtos;
        private OpçãoSeleçãoÚnica<FormaDePagamentoEnum> formaDePagamentoSelecionada;
        private OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum> condiçãoDePagamentoSelecionada;
        private OpçãoSeleçãoÚnica<int> quantidadeDeParcelasSelecionada;
        private decimal valorDescontoEmReais;
        private decimal valorDescontoEmPorcentagem;
        private decimal valorAcréscimo;
        private string nomeCliente;
        private Guid? idCliente;
        private List<ParcelamentoViewModel> parcelas;

        public CarrinhoViewModel()
        {
            Produtos = new ObservableRangeCollection<VendaProdutoViewModel>();
            Parcelas = new List<ParcelamentoViewModel>();
        }

        /// <summary>
        /// The setter notifies only when the whole collection is replaced. Changes to items inside
        /// it update the totals only through the methods below, which raise the notices themselves.
        /// </summary>
        public ObservableRangeCollection<VendaProdutoViewModel> Produtos
        {
            get => produtos;
            set
            {
                if (Equals(produtos, value))
                    return;

                produtos = value;
                OnPropertyChanged(nameof(ValorOriginalVenda));
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged();
            }
        }

        public OpçãoSeleçãoÚnica<FormaDePagamentoEnum> FormaDePagamentoSelecionada
        {
            get => formaDePagamentoSelecionada;
            set
            {
                if (Equals(formaDePagamentoSelecionada, value))
                    return;

                formaDePagamentoSelecionada = value;
                OnPropertyChanged();
            }
        }

        public OpçãoSeleçãoÚnica<CondiçãoDePagamentoEnum> CondiçãoDePagamentoSelecionada
        {
            get => condiçãoDePagamentoSelecionada;
            set
            {
                if (Equals(condiçãoDePagamentoSelecionada, value))
                    return;

                condiçãoDePagamentoSelecionada = value;
                OnPropertyChanged();
            }
        }

        public OpçãoSeleçãoÚnica<int> QuantidadeDeParcelasSelecionada
        {
            get => quantidadeDeParcelasSelecionada;
            set
            {
                if (Equals(quantidadeDeParcelasSelecionada, value))
                    return;

                quantidadeDeParcelasSelecionada = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Sums each product's ValorTotal, so an empty cart gives 0.
        /// </summary>
        public decimal ValorOriginalVenda => Produtos.Sum(x => x.ValorTotal);

        public decimal ValorDescontoEmReais
        {
            get => valorDescontoEmReais;
            set
            {
                if (decimal.Equals(valorDescontoEmReais, value))
                    return;

                valorDescontoEmReais = value;
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged();
            }
        }

        public decimal ValorDescontoEmPorcentagem
        {
            get => valorDescontoEmPorcentagem;
            set
            {
                if (decimal.Equals(valorDescontoEmPorcentagem, value))
                    return;

                valorDescontoEmPorcentagem = value;
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged();
            }
        }

        public decimal ValorAcréscimo
        {
            get => valorAcréscimo;
            set
            {
                if (decimal.Equals(valorAcréscimo, value))
                    return;

                valorAcréscimo = value;
                OnPropertyChanged(nameof(ValorFinalVenda));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The percentage discount applies to the original value, then the fixed discount and
        /// surcharge follow. For example, 200 with 10% is 180; minus 5 gives 175; plus 2.50 gives
        /// 177.50. decimal.Round uses banker's rounding by default.
        /// </summary>
        public decimal ValorFinalVenda => decimal.Round(AplicarDescontos() + ValorAcréscimo, 2);

        public string NomeCliente
        {
            get => nomeCliente;
            set
            {
                if (string.Equals(nomeCliente, value, StringComparison.Ordinal))
                    return;

                nomeCliente = value;
                OnPropertyChanged();
            }
        }

        public Guid? IdCliente
        {
            get => idCliente;
            set
            {
                if (Equals(idCliente, value))
                    return;

                idCliente = value;
                OnPropertyChanged();
            }
        }

        public List<ParcelamentoViewModel> Parcelas
        {
            get => parcelas;
            set
            {
                if (Equals(parcelas, value))
                    return;

                parcelas = value;
                OnPropertyChanged();
            }
        }

        public void AdicionarProduto(VendaProdutoViewModel produto)
        {
            // Items are matched by product code and color code, not by instance. A new item has
            // its Quantidade reset to 1 before being added. A repeat only increments the held
            // item, and the passed object is not stored.
            var produtoJáAdicionado = Produtos.FirstOrDefault(x => x.CódigoProduto == produto.CódigoProduto && x.CódigoCor == produto.CódigoCor);

            if (produtoJáAdicionado == null)
            {
                produto.Quantidade = 1;
                Produtos.Add(produto);
            }
            else
                produtoJáAdicionado.Quantidade++;

            OnPropertyChanged(nameof(ValorOriginalVenda));
            OnPropertyChanged(nameof(ValorFinalVenda));
        }

        public void DiminuirQuantidade(VendaProdutoViewModel produto)
        {
            var produtoJáAdicionado = Produtos.FirstOrDefault(x => x.CódigoProduto == produto.CódigoProduto && x.CódigoCor == produto.CódigoCor);

            // Quantity never drops below 1 here; RemoverProduto is the only way out of the cart.
            // If no match is found, the lifted comparison is false and nothing changes.
            if (produtoJáAdicionado?.Quantidade > 1)
                produtoJáAdicionado.Quantidade--;

            OnPropertyChanged(nameof(ValorOriginalVenda));
            OnPropertyChanged(nameof(ValorFinalVenda));
        }

        public void AumentarQuantidade(VendaProdutoViewModel produto)
        {
            var produtoJáAdicionado = Produtos.FirstOrDefault(x => x.CódigoProduto == produto.CódigoProduto && x.CódigoCor == produto.CódigoCor);

            // Unlike AdicionarProduto, this does not add a product that is not yet in the cart.
            if (produtoJáAdicionado != null)
                produtoJáAdicionado.Quantidade++;

            OnPropertyChanged(nameof(ValorOriginalVenda));
            OnPropertyChanged(nameof(ValorFinalVenda));
        }

        public void RemoverProduto(VendaProdutoViewModel produto)
        {
            // Removal goes through the collection's equality match rather than the code-and-color
            // lookup used elsewhere. The argument must therefore be the held instance or compare
            // equal to it.
            Produtos.Remove(produto);
            OnPropertyChanged(nameof(ValorOriginalVenda));
            OnPropertyChanged(nameof(ValorFinalVenda));
        }

        private decimal AplicarDescontos()
        {
            var valor = AplicarDescontoPorPorcentagem();
            // Subtracted after the percentage step, so the percentage is never taken off an
            // already-reduced value.
            valor -= ValorDescontoEmReais;
            return valor;
        }

        private decimal AplicarDescontoPorPorcentagem()
        {
            // The percentage is stored as a whole number: 10 means 10%.
            var descontoEmReais = ValorOriginalVenda * (ValorDescontoEmPorcentagem / 100);
            var valor = ValorOriginalVenda - descontoEmReais;
            return valor;
        }

        public void AtualizarModificaçõesNoPreço(decimal valorDescontoEmReais, decimal valorDescontoEmPorcentagem, decimal valorAcréscimoReais)
        {
            // Each setter raises its own ValorFinalVenda notice, so one call can raise up to
            // three.
            ValorDescontoEmReais = valorDescontoEmReais;
            ValorDescontoEmPorcentagem = valorDescontoEmPorcentagem;
            ValorAcréscimo = valorAcréscimoReais;
        }

        public void CalcularParcelas(int quantidadeDeParcelas)
        {
            Parcelas.Clear();

            // A count of zero or less, or no selected payment form, leaves Parcelas empty after
            // the Clear.
            if (quantidadeDeParcelas > 0 && FormaDePagamentoSelecionada != null)
            {
                // Each share is truncated down to cents. For 100.00 over 3 this gives 33.33, and
                // the leftover 0.01 goes to the first installment below, giving 33.34, 33.33 and
                // 33.33.
                var valorParcela = Math.Floor(ValorFinalVenda / quantidadeDeParcelas * 100) / 100;

                // Installment i is due i months after today's UTC date, so the first falls one
                // month ahead.
                for (int i = 1; i <= quantidadeDeParcelas; i++)
                    Parcelas.Add(new ParcelamentoViewModel
                    {
                        Valor = valorParcela,
                        NúmeroDaParcela = i,
                        DataRecebimento = DateTime.UtcNow.Date.AddMonths(i),
                        FormaDePagamento = FormaDePagamentoSelecionada.Chave
                    });

                // Index 0 is installment 1 because the loop adds them in number order.
                Parcelas[0].Valor += (ValorFinalVenda - (valorParcela * quantidadeDeParcelas));
            }
        }

        /// <summary>
        /// Values of installments numbered below parcelaInicial are kept, and the rest of the final
        /// total is spread from parcelaInicial on. For example, with a total of 100 and three
        /// installments where #1 was set to 50, calling with 2 leaves 50 to spread, giving 25 and
        /// 25.
        /// </summary>
        public void RecalcularParcelas(int parcelaInicial)
        {
            if (!Parcelas.Any())
                return;

            var parcelasASeremCalculadas = Parcelas.Where(x => x.NúmeroDaParcela >= parcelaInicial).ToList();

            if (parcelasASeremCalculadas.Any())
            {
                var somatóriaParcelasAnteriores = Parcelas.Where(x => x.NúmeroDaParcela < parcelaInicial).Sum(x => x.Valor);
                var restoParaDistribuir = ValorFinalVenda - somatóriaParcelasAnteriores;

                DistribuirValorNasParcelasRestantes(restoParaDistribuir, parcelaInicial, parcelasASeremCalculadas);
            }
            else
            {
                // When parcelaInicial is past every installment number, the highest-numbered
                // installment keeps its value. The remainder is then spread over the others from
                // installment 1. Those others are chosen by list position, which matches number
                // order for lists built by CalcularParcelas.
                var última = Parcelas.OrderBy(x => x.NúmeroDaParcela).LastOrDefault();
                var restoParaDistribuir = ValorFinalVenda - última.Valor;
                var parcelasRestantes = Parcelas.Take(Parcelas.Count - 1).ToList();

                if (parcelasRestantes.Any())
                    DistribuirValorNasParcelasRestantes(restoParaDistribuir, 1, parcelasRestantes);
            }
        }

        public void SubtrairUmMêsDataRecebimentoDasParcelas()
        {
            // Dates are reset by list position: the first becomes today's UTC date and each
            // following one a month later. That is one month earlier than CalcularParcelas sets
            // them.
            for (var i = 0; i < Parcelas.Count; i++)
                Parcelas[i].DataRecebimento = DateTime.UtcNow.Date.AddMonths(i);
        }

        private void DistribuirValorNasParcelasRestantes(decimal valorRestante, int parcelaInicial, IList<ParcelamentoViewModel> parcelasRestantes)
        {
            // Shares are truncated to cents as in CalcularParcelas. For example, 50 over 3 gives
            // 16.66 each.
            var valorParcela = Math.Floor(valorRestante / parcelasRestantes.Count * 100) / 100;

            foreach (var parcela in parcelasRestantes)
            {
                // The truncation remainder (0.02 in the 50-over-3 case, giving 16.68) goes only to
                // the installment numbered parcelaInicial. If none carries that number, no
                // installment receives it.
                if (parcela.NúmeroDaParcela == parcelaInicial)
                {
                    var resto = valorRestante - (valorParcela * parcelasRestantes.Count);
                    parcela.Valor = valorParcela + resto;
                }
                else
                    parcela.Valor = valorParcela;

                // Negative values become zero, which happens when the kept installments already
                // exceed the final total.
                parcela.Valor = Math.Max(parcela.Valor, decimal.Zero);
            }
        }
    }
}
