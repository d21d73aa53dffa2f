/*
 * Screen logic for the accounts-receivable filter page: it loads receivables due in a date window,
 * joins each to its sale for client name and installment count, and exposes the sorted list and
 * its total for binding. On arrival it disables the menu gesture through the event aggregator and
 * loads the default window; leaving re-enables it. Running FiltrarCommand reloads with the current
 * dates and publishes the old and new totals. Tapping a row while a selection is active clears it
 * and navigates to the payment details page with the installment id.
 */
using AutoMapper;
using MvvmHelpers;
using PanCardView;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class FiltroContasAReceberPageViewModel : BindableBase, INavigatedAware
    {
        #region - Atributos e Propriedades -

        private readonly INavigationService _navigationService;
        private readonly IRecebíveisRepositório _recebíveisRepositório;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IEventAggregator _eventAggregator;
        public ICommand FiltrarCommand { get; }

        /// <summary>
        /// Replaced as a whole rather than edited in place, so this setter is where TotalRecebíveis
        /// gets its change notification.
        /// </summary>
        private ObservableRangeCollection<RecebívelViewModel> _recebíveis;
        public ObservableRangeCollection<RecebívelViewModel> Recebíveis
        {
            get { return _recebíveis; }
            set
            {
                if (Equals(_recebíveis, value)) return;

                _recebíveis = value;

                // TotalRecebíveis is derived from this collection, so it is announced here
                // whenever the collection is swapped.
                OnPropertyChanged(nameof(TotalRecebíveis));
                OnPropertyChanged(nameof(Recebíveis));
            }
        }

        /// <summary>
        /// Recomputed on every read; an empty collection sums to 0.
        /// </summary>
        public decimal TotalRecebíveis => Recebíveis.Sum(x => x.ValorRecebível);

        public Command<RecebívelViewModel> NavegarParaDadosRecebimentoCommand { get; }

        private DateTime _dataInicioPeríodoFiltro;
        public DateTime DataInicioPeríodoFiltro
        {
            get { return _dataInicioPeríodoFiltro; }
            set
            {
                if (DateTime.Equals(_dataInicioPeríodoFiltro, value)) return;

                _dataInicioPeríodoFiltro = value;
                OnPropertyChanged(nameof(DataInicioPeríodoFiltro));
            }
        }

        private DateTime _dataFimPeríodoFiltro;
        public DateTime DataFimPeríodoFiltro
        {
            get { return _dataFimPeríodoFiltro; }
            set
            {
                if (DateTime.Equals(_dataFimPeríodoFiltro, value)) return;

                _dataFimPeríodoFiltro = value;
                OnPropertyChanged(nameof(DataFimPeríodoFiltro));
            }
        }

        private RecebívelViewModel _recebívelSelecionado;
        public RecebívelViewModel RecebívelSelecionado
        {
            get { return _recebívelSelecionado; }
            set
            {
                if (Equals(_recebívelSelecionado, value)) return;

                _recebívelSelecionado = value;
                OnPropertyChanged(nameof(RecebívelSelecionado));
            }
        }

        #endregion

        #region - Construtor -

        public FiltroContasAReceberPageViewModel(INavigationService navigationService, IRecebíveisRepositório recebíveisRepositório, IVendasRepositório vendasRepositório, IMapper mapper, IEventAggregator eventAggregator)
        {
            _navigationService = navigationService;
            _recebíveisRepositório = recebíveisRepositório;
            _vendasRepositório = vendasRepositório;
            _eventAggregator = eventAggregator;

            // Default window runs from midnight today, local time, to midnight 90 days later.
            DataInicioPeríodoFiltro = DateTime.Now.Date;
            DataFimPeríodoFiltro = DateTime.Now.Date.AddDays(90);

            Recebíveis = new ObservableRangeCollection<RecebívelViewModel>();
            FiltrarCommand = new Command(async () => await FiltrarRecebíveis());

            // The tapped row arrives as the command parameter and supplies the id used for
            // navigation.
            NavegarParaDadosRecebimentoCommand = new Command<RecebívelViewModel>(async (recebível) => await NavegarParaDadosRecebimento(recebível));
        }

        #endregion

        #region - Métodos -

        /// <summary>
        /// Reloads receivables for the current window, then their sales; the old total is captured
        /// before Recebíveis is replaced so the published payload can carry both. Example: a total
        /// of 150 before and 200 after publishes ValorAnterior 150 and ValorAtual 200.
        /// </summary>
        private async Task FiltrarRecebíveis()
        {
            var recebíveisDoBanco = await _recebíveisRepositório.ObterRecebíveis(true, DataInicioPeríodoFiltro, DataFimPeríodoFiltro);
            var vendasDoBanco = await _vendasRepositório.ObterVendasDosRecebíveis(recebíveisDoBanco);

            var valorAnterior = TotalRecebíveis;

            Recebíveis = GerarListaDosRecebíveis(recebíveisDoBanco, vendasDoBanco);
            _eventAggregator.GetEvent<FiltroRecebíveisEvent>().Publish(new FiltroRecebíveisPayload() { ValorAnterior = valorAnterior, ValorAtual = TotalRecebíveis });
        }

        /// <summary>
        /// Builds one row per receivable, joining the sale through the installment's IdVenda. When
        /// no sale matches, NomeCliente stays null and TotalParcelas becomes 0. Rows are sorted
        /// ascending by receipt date with the time dropped, and rows on the same date keep
        /// repository order. No receivables yields an empty collection.
        /// </summary>
        private ObservableRangeCollection<RecebívelViewModel> GerarListaDosRecebíveis(System.Collections.Generic.IEnumerable<VendaRecebível> recebíveis, System.Collections.Generic.IEnumerable<Venda> vendas)
        {
            var recebíveisParaExibir = new System.Collections.Generic.List<RecebívelViewModel>();

            if (recebíveis.Any())
            {
                foreach (var recebívelDoBanco in recebíveis)
                {
                    var venda = BuscarVendaDoRecebível(vendas, recebívelDoBanco);

                    recebíveisParaExibir.Add(new RecebívelViewModel()
                    {
                        IdParcela = recebívelDoBanco.IdParcela,
                        DataRecebimento = recebívelDoBanco.DataRecebimento.Date,
                        NomeCliente = venda?.NomeCliente,
                        NúmeroRecebível = recebívelDoBanco.NúmeroRecebível,
                        ValorRecebível = recebívelDoBanco.ValorRecebível,
                        FormaDePagamento = recebívelDoBanco.FormaDePagamento,
                        TotalParcelas = venda?.Parcelas?.Count ?? 0,
                        ValorTotalParcela = recebívelDoBanco.Parcela.ValorParcela
                    });
                }
            }

            return new ObservableRangeCollection<RecebívelViewModel>(recebíveisParaExibir.OrderBy(x => x.DataRecebimento));
        }

        private Venda BuscarVendaDoRecebível(System.Collections.Generic.IEnumerable<Venda> vendas, VendaRecebível recebível)
        {
            // First sale whose Id equals the installment's IdVenda, or null when none matches; any
            // later sale with the same Id is ignored.
            return vendas.FirstOrDefault(x => x.Id == recebível.Parcela.IdVenda);
        }

        private async Task NavegarParaDadosRecebimento(RecebívelViewModel recebível)
        {
            // Navigation happens only while a row is selected; clearing the selection first leaves
            // RecebívelSelecionado null when this page is shown again.
            if (RecebívelSelecionado != null)
            {
                RecebívelSelecionado = null;
                // The details page receives the installment id under the key
                // "RecebívelSelecionado", not the row object.
                await _navigationService.NavigateAsync("DadosRecebimentoPage", new Prism.Navigation.NavigationParameters
                {
                    { "RecebívelSelecionado", recebível.IdParcela },
                });
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Re-enables the menu gesture that OnNavigatedTo turned off.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Keeps the menu gesture off while this page is shown.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            // Loads the current window as FiltrarRecebíveis does, but publishes no
            // FiltroRecebíveisEvent.
            var recebíveisDoBanco = await _recebíveisRepositório.ObterRecebíveis(true, DataInicioPeríodoFiltro, DataFimPeríodoFiltro);
            var vendasDoBanco = await _vendasRepositório.ObterVendasDosRecebíveis(recebíveisDoBanco);

            Recebíveis = GerarListaDosRecebíveis(recebíveisDoBanco, vendasDoBanco);
        }

        #endregion
    }
}
