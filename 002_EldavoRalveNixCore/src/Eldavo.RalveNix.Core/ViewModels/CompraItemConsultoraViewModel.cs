/*
 * Models one purchased item line where Quantidade is the bought amount and QuantidadeSelecionada
 * is a count the user steps with AumentarQuantidade and DiminuirQuantidade. Those two methods keep
 * QuantidadeMaxAtingida in step with the selection. The product id and size are derived from the
 * full product code, and both totals are computed on read rather than stored. Setters of the
 * inputs also raise notifications for the derived properties that read them, so the bound totals,
 * id and size refresh together.
 */
namespace Eldavo.RalveNix.Core.ViewModels
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Prism.Mvvm;

    public class CompraItemConsultoraViewModel : BindableBase
    {
        private string códigoCompletoProduto;
        private int quantidade;
        /// <summary>
        /// The public setter does not check this field against Quantidade; only AumentarQuantidade
        /// enforces that bound.
        /// </summary>
        private int quantidadeSelecionada = 0;
        private bool quantidadeMaxAtingida;
        private decimal preçoUnitário;
        private bool movimentacaoEnviada = false;
        private bool selecionavel = true;
        private ProdutoViewModel produto;
        private bool produtoSelecionado;

        public string CódigoCompletoProduto
        {
            get
            {
                return this.códigoCompletoProduto;
            }

            set
            {
                if (string.Equals(this.códigoCompletoProduto, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.códigoCompletoProduto = value;
                // IdProduto, Tamanho and the validated code have no setters and are computed from
                // this field, so each of them is announced here.
                this.OnPropertyChanged(nameof(this.CódigoCompletoProdutoValidado));
                this.OnPropertyChanged(nameof(this.IdProduto));
                this.OnPropertyChanged(nameof(this.Tamanho));
                this.OnPropertyChanged(nameof(this.CódigoCompletoProduto));
            }
        }

        /// <summary>
        /// Returns the first six characters, or "0" when the code is null or shorter than six. For
        /// example, "1234567P" gives "123456" and "12345" gives "0".
        /// </summary>
        private string CódigoCompletoProdutoValidado
        {
            get
            {
                if (this.CódigoCompletoProduto == null || this.CódigoCompletoProduto.Length < 6)
                {
                    return "0";
                }

                return this.CódigoCompletoProduto.ToString().Substring(0, 6);
            }
        }

        public int IdProduto
        {
            get
            {
                // Only an all-digit prefix is parsed, so "AB1234" fails the pattern and yields 0.
                // Six digits always fit in an int, so int.Parse cannot overflow here.
                bool IsText = Regex.IsMatch(this.CódigoCompletoProdutoValidado, @"^\d+$");
                if (!IsText)
                {
                    return 0;
                }

                return int.Parse(this.CódigoCompletoProdutoValidado);
            }
        }

        public int Quantidade
        {
            get
            {
                return this.quantidade;
            }

            set
            {
                if (this.quantidade == value)
                {
                    return;
                }
                // Changing Quantidade neither lowers QuantidadeSelecionada nor recomputes
                // QuantidadeMaxAtingida. ValorTotal is computed from this value, so it is
                // announced as well.
                this.quantidade = value;

                this.OnPropertyChanged(nameof(this.ValorTotal));
                this.OnPropertyChanged(nameof(this.Quantidade));
            }
        }

        public int QuantidadeSelecionada
        {
            get
            {
                return this.quantidadeSelecionada;
            }

            set
            {
                if (this.quantidadeSelecionada == value)
                {
                    return;
                }

                this.quantidadeSelecionada = value;
                this.OnPropertyChanged(nameof(this.ValorTotalSelecionado));
                this.OnPropertyChanged(nameof(this.QuantidadeSelecionada));
            }
        }

        public decimal ValorTotalSelecionado
        {
            get
            {
                // This reads the product's Preço rather than PreçoUnitário, so Produto must be
                // assigned before the value is read. For example, Preço 12.50 with 3 selected
                // gives 37.50.
                return this.Produto.Preço * this.QuantidadeSelecionada;
            }
        }

        public bool QuantidadeMaxAtingida
        {
            get
            {
                return this.quantidadeMaxAtingida;
            }

            set
            {
                if (this.quantidadeMaxAtingida == value)
                {
                    return;
                }

                this.quantidadeMaxAtingida = value;
                this.OnPropertyChanged(nameof(this.QuantidadeMaxAtingida));
            }
        }

        public decimal PreçoUnitário
        {
            get
            {
                return this.preçoUnitário;
            }

            set
            {
                if (decimal.Equals(this.preçoUnitário, value))
                {
                    return;
                }

                this.preçoUnitário = value;
                this.OnPropertyChanged(nameof(this.ValorTotal));
                this.OnPropertyChanged(nameof(this.PreçoUnitário));
            }
        }

        public ProdutoViewModel Produto
        {
            get
            {
                return this.produto;
            }

            set
            {
                if (object.Equals(this.produto, value))
                {
                    return;
                }

                this.produto = value;
                // Produto feeds ValorTotalSelecionado and Tamanho, so both are announced whenever
                // it changes.
                this.OnPropertyChanged(nameof(this.ValorTotalSelecionado));
                this.OnPropertyChanged(nameof(this.Tamanho));
                this.OnPropertyChanged(nameof(this.Produto));
            }
        }

        public string Tamanho
        {
            get
            {
                return this.ObterTamanho(this.CódigoCompletoProduto);
            }
        }

        public decimal ValorTotal
        {
            get
            {
                return this.ObterValor();
            }
        }

        /// <summary>
        /// Obtenho o valor considerando as quantidades e preço unitários.
        /// </summary>
        decimal ObterValor()
        {
            try
            {
                // Bought quantity times unit price, for example 4 × 9.90 = 39.60.
                return this.Quantidade * this.PreçoUnitário;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string ObterTamanho(string codigoProdutoCompleto)
        {
            // Finds the size entry whose full code equals the given code. Any missing link (no
            // Produto, no Tamanhos, or no match) yields "0".
            return this.Produto?.Tamanhos?.FirstOrDefault(x => x.CódigoCompletoProduto == codigoProdutoCompleto)?.Tamanho.ToString() ?? "0";
        }

        public bool MovimentacaoEnviada
        {
            get
            {
                return this.movimentacaoEnviada;
            }

            set
            {
                if (this.movimentacaoEnviada == value)
                {
                    return;
                }

                this.movimentacaoEnviada = value;
                this.OnPropertyChanged(nameof(this.MovimentacaoEnviada));
            }
        }

        public bool Selecionavel
        {
            get
            {
                return this.selecionavel;
            }

            set
            {
                if (this.selecionavel == value)
                {
                    return;
                }

                this.selecionavel = value;
                this.OnPropertyChanged(nameof(this.Selecionavel));
            }
        }

        public void DiminuirQuantidade()
        {
            // The count never goes below zero, and each decrement clears the max flag.
            if (QuantidadeSelecionada > 0)
            {
                QuantidadeSelecionada--;
                this.QuantidadeMaxAtingida = false;
            }
        }

        public void AumentarQuantidade()
        {
            // With Quantidade 3, a call at 2 moves the count to 3 and sets the flag, while a call
            // at 3 leaves the count unchanged and keeps the flag set. With Quantidade 0, the first
            // call only sets the flag.
            if (this.QuantidadeSelecionada + 1 <= this.Quantidade)
            {
                this.QuantidadeSelecionada++;
                if (this.QuantidadeSelecionada >= this.Quantidade)
                {
                    this.QuantidadeMaxAtingida = true;
                }
                else
                {
                    this.QuantidadeMaxAtingida = false;
                }
            }
            else
            {
                this.QuantidadeMaxAtingida = true;
            }
        }

        public bool ProdutoSelecionado
        {
            get
            {
                return produtoSelecionado;
            }
            set
            {
                if (produtoSelecionado == value)
                    return;

                produtoSelecionado = value;
                this.OnPropertyChanged(nameof(this.ProdutoSelecionado));
            }
        }

        public void Selecionar(bool selecionar)
        {
            // This has the same effect as setting ProdutoSelecionado, and the setter skips the
            // notification when the value is unchanged.
            ProdutoSelecionado = selecionar;
        }
    }
}
