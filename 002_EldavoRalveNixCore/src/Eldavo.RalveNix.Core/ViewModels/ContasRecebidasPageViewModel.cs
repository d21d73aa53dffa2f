/*
 * Lists fully paid receipts within a date range, grouped by installment, with counts and a total
 * value for the active ones. InitializeAsync sets the range to the last thirty days and runs a
 * search. Every later arrival on the page searches again with the current range, as does
 * FiltrarRegistrosCommand. Each search replaces the contents of the single Recebidos collection
 * created in the constructor rather than assigning a new one, and hides the totals when nothing is
 * found. Selecting an item opens its payment details, and another command opens the receipt search
 * page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using MvvmHelpers;
using Prism.Navigation;
using Prism.Mvvm;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Services;
using Xamarin.Forms;
using Prism.Commands;
using Prism.Services;
using Eldavo.RalveNix.Core.Views;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ContasRecebidasPageViewModel : BindableBase, IInitializeAsync, INavigationAware, INavigatedAware
    {
        private readonly AgrupadorDeRecebidos _agrupadorDeRecebidos;
        private readonly INavigationService _navigationService;
        private readonly IRecebidosRepositório _recebidosRepositório;
        private readonly IMapper _mapper;
        private ObservableRangeCollection<RecebidoViewModel> _recebidos;

        public ObservableRangeCollection<RecebidoViewModel> Recebidos
        {
            get => _recebidos;
            set
            {
                if (Equals(_recebidos, value))
                {
                    return;
                }

                _recebidos = value;
                RaisePropertyChanged(nameof(RegistrosEncontrados));
                RaisePropertyChanged(nameof(Recebidos));
            }
        }

        private RecebidoViewModel _recebidoSelecionado;

        public RecebidoViewModel RecebidoSelecionado
        {
            get => _recebidoSelecionado;
            set
            {
                if (Equals(_recebidoSelecionado, value))
                {
                    return;
                }

                _recebidoSelecionado = value;
                RaisePropertyChanged(nameof(RecebidoSelecionado));
            }
        }

        public Command<RecebidoViewModel> ItemSelectedCommand { get; }

        public Command FiltrarRegistrosCommand { get; }

        public Command BuscarRecebidosCommand { get; }

        private DateTime _dataInicioPeríodoFiltro;

        public DateTime DataInicioPeríodoFiltro
        {
            get => _dataInicioPeríodoFiltro;
            set
            {
                if (Equals(_dataInicioPeríodoFiltro, value))
                {
                    return;
                }

                _dataInicioPeríodoFiltro = value;
                RaisePropertyChanged(nameof(DataInicioPeríodoFiltro));
            }
        }

        private DateTime _dataFimPeríodoFiltro;

        public DateTime DataFimPeríodoFiltro
        {
            get => _dataFimPeríodoFiltro;
            set
            {
                if (Equals(_dataFimPeríodoFiltro, value))
                {
                    return;
                }

                _dataFimPeríodoFiltro = value;
                RaisePropertyChanged(nameof(DataFimPeríodoFiltro));
            }
        }

        /// <summary>
        /// Relies on Recebidos being non-null, which the constructor ensures before anything reads
        /// it.
        /// </summary>
        public bool RegistrosEncontrados => Recebidos.Any();

        private int _totalContas;

        public int TotalContas
        {
            get => _totalContas;
            set
            {
                if (_totalContas.Equals(value))
                    return;

                _totalContas = value;

                RaisePropertyChanged(nameof(TotalContas));
            }
        }

        private int _totalReferencias;

        public int TotalReferencias
        {
            get => _totalReferencias;
            set
            {
                if (_totalReferencias.Equals(value))
                    return;

                _totalReferencias = value;

                RaisePropertyChanged(nameof(TotalReferencias));
            }
        }

        private decimal _valorTotalContas;

        public decimal ValorTotalContas
        {
            get => _valorTotalContas;
            set
            {
                if (_valorTotalContas.Equals(value))
                    return;

                _valorTotalContas = value;

                RaisePropertyChanged(nameof(ValorTotalContas));
            }
        }

        private bool _visualizarTotais;

        public bool VisualizarTotais
        {
            get => _visualizarTotais;
            set
            {
                if (_visualizarTotais.Equals(value))
                    return;

                _visualizarTotais = value;

                RaisePropertyChanged(nameof(VisualizarTotais));
            }
        }

        public ContasRecebidasPageViewModel(AgrupadorDeRecebidos agrupadorDeRecebidos, INavigationService navigationService, IRecebidosRepositório recebidosRepositório, IMapper mapper)
        {
            _agrupadorDeRecebidos = agrupadorDeRecebidos;
            _navigationService = navigationService;
            _recebidosRepositório = recebidosRepositório;
            _mapper = mapper;

            // Created once here; every later search fills this same instance.
            Recebidos = new ObservableRangeCollection<RecebidoViewModel>();

            ItemSelectedCommand = new Command<RecebidoViewModel>(async (RecebidoViewModel recebido) => await NavegarParaDetalhes(recebido));
            FiltrarRegistrosCommand = new Command(async () => await PesquisarRecebidosPorData());
            BuscarRecebidosCommand = new Command(async () => await NavegarParaBuscaRecebidos());
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            InicializarPeríodoDoFiltroParaUltimosTrintaDias();
            await PesquisarRecebidosPorData();
        }

        private async Task PesquisarRecebidosPorData()
        {
            // Passes only the date parts, so any time of day in the filter dates is dropped.
            var recebidosDoBanco = await _recebidosRepositório.ObterRecebidosComPagamentoTotalNoPeríodo(DataInicioPeríodoFiltro.Date, DataFimPeríodoFiltro.Date);

            AdicionarRecebidosVálidos(recebidosDoBanco);

            // Needed because Clear and ReplaceRange change the collection's contents without going
            // through the Recebidos setter, the only other place that raises this.
            RaisePropertyChanged(nameof(RegistrosEncontrados));
        }

        private void AdicionarRecebidosVálidos(IEnumerable<VendaRecebido> recebidosDoBanco)
        {
            // True for both a null result and an empty one: null?.Any() gives null, which ?? turns
            // into true. The list is emptied and the totals are hidden, but the last computed
            // totals keep their values.
            if (!recebidosDoBanco?.Any() ?? true)
            {
                Recebidos.Clear();
                VisualizarTotais = false;

                return;
            }

            // Groups the receipts by installment into view models; the same sequence then fills
            // the list and feeds the totals.
            var recebidosViewModel = _agrupadorDeRecebidos.TransformarEmViewModelAgrupandoPorParcela(recebidosDoBanco);

            Recebidos.ReplaceRange(recebidosViewModel);

            // After a non-empty result this is true unless the grouping produced no items.
            VisualizarTotais = Recebidos.Any();

            AtualizarTotaisContasRecebidas(recebidosViewModel);
        }

        private async Task NavegarParaDetalhes(RecebidoViewModel recebido)
        {
            if (recebido != null)
            {
                await _navigationService.NavigateAsync("DadosPagamentoPage", new NavigationParameters
                {
                    {"RecebidoSelecionado", recebido}
                });
            }

            // Clearing the selection afterwards, even for null, leaves no item selected when the
            // user returns, so the same item can be picked again.
            RecebidoSelecionado = null;
        }

        private async Task NavegarParaBuscaRecebidos()
        {
            await _navigationService.NavigateAsync(nameof(BuscaRecebidosPage));
        }

        private void InicializarPeríodoDoFiltroParaUltimosTrintaDias()
        {
            // Both dates come from the UTC clock, so near midnight the range can be a day off from
            // the device's local date. The start is 30 days before today.
            DataInicioPeríodoFiltro = DateTime.UtcNow.Date.AddDays(-30);
            DataFimPeríodoFiltro = DateTime.UtcNow.Date;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Searches on every arrival with whatever range is set, so coming back from details or
            // search refreshes the list.
            await PesquisarRecebidosPorData();
        }

        public void AtualizarTotaisContasRecebidas(IEnumerable<RecebidoViewModel> repositorio)
        {
            // Counts and sums only active items. TotalContas and TotalReferencias are computed the
            // same way, so they hold the same count. Example: three items, two of them active with
            // 50 and 70 received, give 2, 2 and 120.
            TotalContas = repositorio.Where(x => x.Ativo).Count();
            TotalReferencias = repositorio.Count(x => x.Ativo);
            ValorTotalContas = repositorio.Where(x => x.Ativo).Sum(a => a.ValorTotalRecebido);
        }
    }
}
