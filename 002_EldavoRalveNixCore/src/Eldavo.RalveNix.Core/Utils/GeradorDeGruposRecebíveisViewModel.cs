/*
 * Sorts receivables into three groups shown in a fixed order: overdue ("Vencidos"), due today
 * ("Hoje") and due in the current calendar month ("Esse mês"). Each filter compares the date part
 * of DataRecebimento with DateTime.Today. GerarGrupo then joins each receivable to its sale
 * through Parcela.IdVenda and builds date-sorted RecebívelViewModel items. The groups overlap: a
 * receivable due today, or overdue from earlier this month, also appears in "Esse mês".
 */
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eldavo.RalveNix.Core.Utils
{
    public class GeradorDeGruposRecebíveisViewModel
    {
        public virtual IList<GrupoRecebíveisViewModel> GerarGruposDeRecebíveis(IEnumerable<Venda> vendas, IEnumerable<VendaRecebível> recebíveis)
        {
            List<GrupoRecebíveisViewModel> gruposRecebíveis = new List<GrupoRecebíveisViewModel>();
            // Both inputs are turned into lists because they are enumerated many times: once by
            // each of the three filters and once per receivable by the sale lookup.
            vendas = vendas.ToList();
            recebíveis = recebíveis.ToList();
            // The order of these Add calls is the order in which the groups are returned.
            gruposRecebíveis.Add(FiltrarRecebíveisVencidos(vendas, recebíveis));
            gruposRecebíveis.Add(FiltrarRecebíveisParaHoje(vendas, recebíveis));
            gruposRecebíveis.Add(FiltrarRecebíveisParaEsseMês(vendas, recebíveis));

            return gruposRecebíveis;
        }

        private GrupoRecebíveisViewModel FiltrarRecebíveisVencidos(IEnumerable<Venda> vendas, IEnumerable<VendaRecebível> recebíveis)
        {
            // Only the date part is compared, so a receivable due earlier today at any hour counts
            // as today, not as overdue.
            var recebíveisVencidos = recebíveis.Where(x => x.DataRecebimento.Date < DateTime.Today).ToList();
            return GerarGrupo("Vencidos", vendas, recebíveisVencidos);
        }

        private GrupoRecebíveisViewModel FiltrarRecebíveisParaHoje(IEnumerable<Venda> vendas, IEnumerable<VendaRecebível> recebíveis)
        {
            var recebíveisParaHoje = recebíveis.Where(x => x.DataRecebimento.Date == DateTime.Today).ToList();
            return GerarGrupo("Hoje", vendas, recebíveisParaHoje);
        }
        private GrupoRecebíveisViewModel FiltrarRecebíveisParaEsseMês(IEnumerable<Venda> vendas, IEnumerable<VendaRecebível> recebíveis)
        {
            // Year and month must both match, so past and future days of the current month are
            // included.
            var recebíveisParaEsseMês = recebíveis.Where(x => x.DataRecebimento.Date.Year == DateTime.Today.Year && x.DataRecebimento.Date.Month == DateTime.Today.Month).ToList();
            return GerarGrupo("Esse mês", vendas, recebíveisParaEsseMês);
        }

        private GrupoRecebíveisViewModel GerarGrupo(string título, IEnumerable<Venda> vendas, IEnumerable<VendaRecebível> recebíveis)
        {
            var grupo = new GrupoRecebíveisViewModel() { Título = título };
            var recebíveisViewModel = new List<RecebívelViewModel>();

            // An empty selection still produces a group with its title and an empty collection.
            if (recebíveis.Any())
            {
                foreach (var recebível in recebíveis)
                {
                    // A matching sale is required, because the initializer below reads
                    // venda.NomeCliente and venda.Parcelas.Count.
                    var venda = BuscarVendaDoRecebível(vendas, recebível);
                    var recebívelViewModel = new RecebívelViewModel()
                    {
                        IdParcela = recebível.IdParcela,
                        DataRecebimento = recebível.DataRecebimento.Date,
                        NúmeroRecebível = recebível.NúmeroRecebível,
                        ValorRecebível = recebível.ValorRecebível,
                        FormaDePagamento = recebível.FormaDePagamento,
                        NomeCliente = venda.NomeCliente,
                        TotalParcelas = venda.Parcelas.Count,
                        ValorTotalParcela = recebível.Parcela.ValorParcela,
                    };

                    recebíveisViewModel.Add(recebívelViewModel);
                }
            }

            // Items are sorted by date in ascending order. OrderBy is stable, so receivables on
            // the same date keep their input order.
            grupo.Recebíveis = new MvvmHelpers.ObservableRangeCollection<RecebívelViewModel>(
                recebíveisViewModel.OrderBy(x => x.DataRecebimento));

            return grupo;
        }

        private Venda BuscarVendaDoRecebível(IEnumerable<Venda> vendas, VendaRecebível recebível)
        {
            // Returns the first sale whose Id equals the installment's IdVenda, or null when there
            // is none.
            return vendas.FirstOrDefault(x => x.Id == recebível.Parcela.IdVenda);
        }
    }
}
