/*
 * Holds a product's stock totals from the distributor, the physical store and the "minha maleta"
 * case, and turns them into display flags and label texts. CalcularDisponibilidadeDosEstoques
 * derives a single availability text from all three totals. AdcionarEstoqueMinhaMaleta raises the
 * case total and, when asked, the matching per-subproduct entry in EstoqueDistribuidorSubproduto.
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Resources;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DadosEstoqueViewModel
    {
        public DadosEstoqueViewModel()
        {
            // Starts with an empty list so callers can add subproduct entries without a null
            // check.
            EstoqueDistribuidorSubproduto = new List<SubprodutoEstoqueViewModel>();
        }

        public long ProdutoId { get; set; }
        public List<SubprodutoEstoqueViewModel> EstoqueDistribuidorSubproduto { get; set; }
        public int? EstoqueTotal { get; set; }
        public int? EstoqueLojaFisicaTotal { get; set; }

        public int EstoqueMinhaMaletaTotal { get; set; }
        public bool MostrarEstoqueTotal => EstoqueTotal.GetValueOrDefault() > 0;
        public bool MostrarEstoqueLojaFisicaTotal => EstoqueLojaFisicaTotal.GetValueOrDefault() > 0;
        public bool MostrarEstoqueMinhaMaletaTotal => EstoqueMinhaMaletaTotal > 0;
        public string TextoLabelMinhaMaleta => EstoqueMinhaMaletaTotal <= 0 ?
                                    AppResources.AdicionarNaMinhaMaleta : AppResources.VerMaleta;

        public string QuantidadePeçasEstoqueMaleta => EstoqueMinhaMaletaTotal <= 0 ?
                                                AppResources.Indisponível : AppResources.Disponível;

        public string DisponibilidadeDosEstoques => CalcularDisponibilidadeDosEstoques();
        public string CalcularDisponibilidadeDosEstoques()
        {
            // A known physical-store total is checked first; a null or non-positive value falls
            // through to the general check below. Example: a store total of 3 with EstoqueTotal
            // null gives SobConsulta, even when the case holds pieces.
            if (EstoqueLojaFisicaTotal.HasValue)
            {
                var estoqueLojaFita = EstoqueLojaFisicaTotal.GetValueOrDefault();
                // With 5 or more store pieces the result still depends on the distributor or case
                // totals; a null EstoqueTotal compares as not greater than zero, so it counts as
                // no stock.
                if (estoqueLojaFita >= 5) return EstoqueTotal > 0 || EstoqueMinhaMaletaTotal > 0 ? AppResources.Disponível : AppResources.Indisponível;
                if (estoqueLojaFita < 5 && estoqueLojaFita > 0) return !(EstoqueTotal > 0) ? AppResources.SobConsulta : AppResources.Disponível;
            }

            // Reached only when the store total is null or at most zero, so the result comes from
            // the distributor and case totals alone.
            if (!(EstoqueTotal > 0) && !(EstoqueLojaFisicaTotal > 0) && EstoqueMinhaMaletaTotal <= 0) return AppResources.Indisponível;

            return AppResources.Disponível;
        }

        public void AdcionarEstoqueMinhaMaleta(string códigoprodutoCompleto, int quantidade, bool carregarDadosSubprodutos)
        {
            // The case total is increased whether or not subproduct data is loaded.
            EstoqueMinhaMaletaTotal = EstoqueMinhaMaletaTotal + quantidade;

            //Atualizar quantidade do subproduto selecionado na minha maleta
            if (carregarDadosSubprodutos)
            {
                // Subproducts are matched by exact code. A missing entry is appended with the
                // given quantity, and the list is recreated first if it was set to null.
                var subprodutoSelecionado = EstoqueDistribuidorSubproduto?.FirstOrDefault(x => x.SubProduto == códigoprodutoCompleto);
                if (subprodutoSelecionado != null)
                {
                    subprodutoSelecionado.EstoqueMinhaMaleta += quantidade;
                    return;
                }
                else
                {
                    if (EstoqueDistribuidorSubproduto == null) EstoqueDistribuidorSubproduto = new List<SubprodutoEstoqueViewModel>();
                    EstoqueDistribuidorSubproduto.Add(new SubprodutoEstoqueViewModel(códigoprodutoCompleto, quantidade));
                }
            }
        }
    }
}
