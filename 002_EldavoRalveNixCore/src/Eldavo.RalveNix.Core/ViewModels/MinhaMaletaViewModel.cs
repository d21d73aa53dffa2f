/*
 * Holds one product line of the user's case: its complete code, the quantity chosen for a sale
 * (Quantidade) and the quantity the case holds (QuantidadeLimite), with values priced at the
 * product's purchase price.
 */
using MvvmHelpers;
using Eldavo.RalveNix.Core.Models;
using System;
using System.Collections.Generic;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MinhaMaletaViewModel
    {
        public MinhaMaletaViewModel()
        {

        }

        public MinhaMaletaViewModel(long idProduto) : this()
        {
            ProdutoId = idProduto;
        }

        public long ProdutoId { get; set; }

        public string CódigoCompletoProduto { get; set; }
        /// <summary>
        /// Computed on each read as Quantidade times Produto.ObterPreçoDeCompra(); for example, 3
        /// pieces at 12.50 give 37.50.
        /// </summary>
        public decimal ValorTotal => ObterValor();
        private decimal ObterValor()
        {
            try
            {
                return (decimal)Quantidade * Produto.ObterPreçoDeCompra();
            }
            catch (Exception)
            {
                throw;
            }
        }
        public List<String> ListaCódigoSubproduto { get; set; }
        public ProdutoViewModel Produto { get; set; }
        public int Quantidade { get; set; }
        public int QuantidadeLimite { get; set; }
        public decimal ValorTotalLimite => ObterValorLimite();
        /// <summary>
        /// True when the chosen quantity reaches or exceeds the held quantity. For example, a limit
        /// of 5 with a quantity of 5 or 6 gives true, and with a quantity of 4 gives false.
        /// </summary>
        public bool QuantidadeDaVendaEsgotaOEstoque()
        {
            return QuantidadeLimite - Quantidade <= 0;
        }

        private decimal ObterValorLimite()
        {
            try
            {
                return (decimal)QuantidadeLimite * Produto.ObterPreçoDeCompra();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void DiminuirQuantidade()
        {
            if (Quantidade > 0)
                Quantidade--;
        }

        public void AumentarQuantidade()
        {
            Quantidade++;
        }

        public void Selecionar(bool selecionar)
        {
            ProdutoSelecionado = selecionar;
        }
        /// <summary>
        /// Characters 6–7 of the complete code; any code shorter than 8 characters gives "00".
        /// </summary>
        public string Tamanho
        {
            get
            {
                if (CódigoCompletoProduto.Length < 8)
                    return "00";
                return CódigoCompletoProduto.Substring(6, 2);
            }
        }
        public bool ProdutoSelecionado { get; set; }
        public string DescricaoCorComercial { get; set; }
    }
}
