/*
 * View model for a sales list page. It loads sales either for one client or for a date period,
 * keeps totals over the active sales, and shows them newest first. On initialization the period
 * bounds are restored from the application store, or default to the last month. A period search
 * writes the bounds back to the store so the next initialization reuses them. When navigation
 * returns with a payment link or a failed sale id, the page shows a toast, and the toast's button
 * either shares the link or opens that sale's details.
 */
using MvvmHelpers;
using Prism.AppModel;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Prism calls InitializeAsync when the page is first navigated to and OnNavigatedTo each time
    /// the page is navigated to, so the initial load happens in the first and return results are
    /// handled in the second.
    /// </summary>
    public class ListaVendasPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        #region Variáveis Privadas
        private readonly INavigationService _navigationService;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IEventAggregator _eventAggregator;
        private readonly IShare _share;
        private readonly IApplicationStore _applicationStore;

        /// <summary>
        /// Set to true in the constructor and set to false only when InitializeAsync receives a
        /// client id.
        /// </summary>
        private bool _apresentarFiltroPeríodo;
        private DateTime _dataInicioPeríodoFiltro;
        private DateTime _dataFimPeríodoFiltro;
        private Venda _vendaSelecionada;
        private string _título = "Lista de Vendas";
        /// <summary>
        /// The constructor creates one instance and later loads replace its contents in place, so
        /// views bound to it keep the same collection.
        /// </summary>
        private ObservableRangeCollection<Venda> _vendas;
        private string _textoToast;
        private string _textoBotãoToast;
        /// <summary>
        /// Holds a link received on return navigation. AçãoToastLinkPagamento checks it before
        /// IdVendaLinkDePagamento, so a non-empty link takes precedence.
        /// </summary>
        private string _linkDePagamento;
        private Guid _idVendaLinkDePagamento;
        /// <summary>
        /// This total and the next two count only sales whose Ativo is true.
        /// </summary>
        private int _totalVendas;
        private int _totalReferencias;
        private decimal _valorTotalMaleta;
        /// <summary>
        /// True when the last loaded list had at least one sale, active or not.
        /// </summary>
        private bool _visualizarTotais;
        #endregion

        #region Propriedades
        public bool ApresentarFiltroPeríodo
        {
            get => _apresentarFiltroPeríodo;
            set
            {
                if (_apresentarFiltroPeríodo == value)
                    return;

                _apresentarFiltroPeríodo = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ApresentarFiltroPeríodo)));
            }
        }
        public DateTime DataInicioPeríodoFiltro
        {
            get => _dataInicioPeríodoFiltro;
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs only in Kind does
                // not raise a change.
                if (DateTime.Equals(_dataInicioPeríodoFiltro, value))
                    return;

                _dataInicioPeríodoFiltro = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataInicioPeríodoFiltro)));
            }
        }
        public DateTime DataFimPeríodoFiltro
        {
            get => _dataFimPeríodoFiltro;
            set
            {
                if (DateTime.Equals(_dataFimPeríodoFiltro, value))
                    return;

                _dataFimPeríodoFiltro = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataFimPeríodoFiltro)));
            }
        }
        public Venda VendaSelecionada
        {
            get => _vendaSelecionada;
            set
            {
                if (Equals(_vendaSelecionada, value))
                    return;

                _vendaSelecionada = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VendaSelecionada)));
            }
        }
        public ObservableRangeCollection<Venda> Vendas
        {
            get => _vendas;
            set
            {
                if (Equals(_vendas, value))
                    return;

                _vendas = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Vendas)));
            }
        }
        public Command<Venda> ItemSelectedCommand { get; }
        public Command SelecionarDataDoFiltroCommand { get; }
        public Command PesquisarRegistrosCommand { get; }
        public Command<PeríodoFiltroEnum> EditarDataFiltroCommand { get; }
        /// <summary>
        /// Bound to the toast button. What it does depends on which toast OnNavigatedTo raised.
        /// </summary>
        public ICommand ToastLinkPagamentoCommand { get; }
        public string Título
        {
            get => _título;
            set
            {
                if (string.Equals(_título, value, StringComparison.Ordinal))
                    return;

                _título = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Título)));
            }
        }
        public string TextoToast
        {
            get => _textoToast;
            set
            {
                if (string.Equals(_textoToast, value, StringComparison.Ordinal))
                    return;

                _textoToast = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextoToast)));
            }
        }
        public string TextoBotãoToast
        {
            get => _textoBotãoToast;
            set
            {
                if (string.Equals(_textoBotãoToast, value, StringComparison.Ordinal))
                    return;

                _textoBotãoToast = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TextoBotãoToast)));
            }
        }
        public string LinkDePagamento
        {
            get => _linkDePagamento;
            set
            {
                if (string.Equals(_linkDePagamento, value, StringComparison.Ordinal))
                    return;

                _linkDePagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(LinkDePagamento)));
            }
        }
        public Guid IdVendaLinkDePagamento
        {
            get => _idVendaLinkDePagamento;
            set
            {
                if (_idVendaLinkDePagamento == value)
                    return;

                _idVendaLinkDePagamento = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IdVendaLinkDePagamento)));
            }
        }
        public int TotalVendas
        {
            get => _totalVendas;
            set
            {
                if (_totalVendas == value)
                    return;

                _totalVendas = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalVendas)));
            }
        }
        public int TotalReferencias
        {
            get => _totalReferencias;
            set
            {
                if (_totalReferencias == value)
                    return;

                _totalReferencias = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalReferencias)));
            }
        }
        public decimal ValorTotalMaleta
        {
            get => _valorTotalMaleta;
            set
            {
                if (decimal.Equals(_valorTotalMaleta, value))
                    return;

                _valorTotalMaleta = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ValorTotalMaleta)));
            }
        }
        public bool VisualizarTotais
        {
            get => _visualizarTotais;
            set
            {
                if (_visualizarTotais == value)
                    return;

                _visualizarTotais = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(VisualizarTotais)));
            }
        }
        #endregion

        #region Construtor
        public ListaVendasPageViewModel(
            INavigationService navigationService,
            IVendasRepositório vendasRepositório,
            IEventAggregator eventAggregator,
            IShare share,
            IApplicationStore applicationStore)
        {
            _navigationService = navigationService;
            _vendasRepositório = vendasRepositório;
            _eventAggregator = eventAggregator;
            _share = share;
            _applicationStore = applicationStore;

            ApresentarFiltroPeríodo = true;
            Vendas = new ObservableRangeCollection<Venda>();

            ItemSelectedCommand = new Command<Venda>(async (venda) => await NavegarParaDetalhes(venda));
            PesquisarRegistrosCommand = new Command(async () => await FiltrarRegistrosComDatas());
            ToastLinkPagamentoCommand = new Command(async () => await AçãoToastLinkPagamento());
        }
        #endregion

        #region Métodos Públicos
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            var vendasFiltradas = new List<Venda>();

            // A null parameters object yields a null Guid?, and GetValueOrDefault then turns it
            // into Guid.Empty. Both a missing id and an empty id therefore take the period branch.
            var idCliente = parameters?.GetValueOrDefault<Guid?>("IdClienteSelecionado");

            // Runs before the branch because the period query in the else branch reads both
            // bounds.
            InicializarPeríodoDoFiltroParaDataConfigurada();

            if (idCliente.GetValueOrDefault() != Guid.Empty)
            {
                vendasFiltradas = (await _vendasRepositório.ObterVendasDoCliente(idCliente.Value)).ToList();
                ApresentarFiltroPeríodo = false;
                Título = parameters.GetValueOrDefault<string>("NomeClienteSelecionado");
            }
            else
                vendasFiltradas = (await _vendasRepositório.ObterVendasNoPeríodo(DataInicioPeríodoFiltro, DataFimPeríodoFiltro)).ToList();

            // Totals are computed before the list is replaced, using the same materialized list.
            VisualizarTotais = vendasFiltradas.Any();

            AtualizarTotaisDaVenda(vendasFiltradas);

            AtualizarVendasEDisparaPropertyChanged(vendasFiltradas);
        }

        private void AtualizarVendasEDisparaPropertyChanged(IEnumerable<Venda> vendasDoBanco)
        {
            // ReplaceRange swaps all items in one operation. For example, sales dated the 3rd,
            // 10th and 7th are shown as 10th, 7th, 3rd.
            Vendas.ReplaceRange(vendasDoBanco.OrderByDescending(x => x.DataVenda));
            // Raised explicitly because the collection instance itself does not change, so the
            // Vendas setter would not fire.
            RaisePropertyChanged(nameof(Vendas));
        }

        private async Task NavegarParaDetalhes(Venda venda)
        {
            // A null venda skips navigation, but the selection is still cleared below.
            if (venda != null)
            {
                await _navigationService.NavigateAsync("DetalhesVendaPage",
                                    new NavigationParameters
                                    {
                                        { "IdVendaSelecionada", venda.Id }
                                    });
            }

            // Runs after navigation on every call, so the bound selection always returns to empty.
            VendaSelecionada = null;
        }
        /// <summary>
        /// Enumerates the sequence three times, once for each total. For example, three sales of
        /// which two are active, with QuantidadeProdutos 2 and null and ValorTotal 10 and 15, give
        /// TotalVendas 2, TotalReferencias 2 and ValorTotalMaleta 25, because Sum over nullable
        /// values skips nulls.
        /// </summary>
        public void AtualizarTotaisDaVenda(IEnumerable<Venda> repositorio)
        {
            TotalVendas = repositorio.Where(x => x.Ativo).Count();
            TotalReferencias = repositorio.Where(x => x.Ativo).Sum(x => x.QuantidadeProdutos) ?? 0;
            ValorTotalMaleta = repositorio.Where(x => x.Ativo).Sum(a => a.ValorTotal);
        }

        private async Task FiltrarRegistrosComDatas()
        {
            // The bounds are persisted before querying so the chosen range survives to the next
            // InitializeAsync.
            await SalvarECarregarDataPeriodo();

            // Always queries by period, ignoring any client the page was opened with.
            var vendasFiltradas = (await _vendasRepositório.ObterVendasNoPeríodo(DataInicioPeríodoFiltro, DataFimPeríodoFiltro)).ToList();

            AtualizarVendasEDisparaPropertyChanged(vendasFiltradas);

            VisualizarTotais = vendasFiltradas.Any();
            AtualizarTotaisDaVenda(vendasFiltradas);

            AtualizarVendasEDisparaPropertyChanged(vendasFiltradas);
        }
        /// <summary>
        /// Builds the filter range. The default is one month before today's UTC date up to today.
        /// AddMonths clamps the day, so the 31st becomes the last day of the previous month when
        /// that month is shorter.
        /// </summary>
        private void InicializarPeríodoDoFiltroParaDataConfigurada()
        {
            DateTime agora = DateTime.UtcNow;
            DateTime dataHoje = agora.Date;

            DataInicioPeríodoFiltro = dataHoje.AddMonths(-1);
            DataFimPeríodoFiltro = dataHoje;

            // Each stored bound overrides its default independently. A stored value is converted
            // to text and parsed back into a DateTime.
            if (_applicationStore.Properties.ContainsKey("DataInicialListaVenda"))
            {
                var dataInicial = _applicationStore.Properties["DataInicialListaVenda"];
                if (dataInicial != null)
                    DataInicioPeríodoFiltro = DateTime.Parse(dataInicial.ToString());
            }

            if (_applicationStore.Properties.ContainsKey("DataFinalListaVenda"))
            {
                var dataFinal = _applicationStore.Properties["DataFinalListaVenda"];
                if (dataFinal != null)
                    DataFimPeríodoFiltro = DateTime.Parse(dataFinal.ToString());
            }
        }
        #endregion

        #region Métodos para Interfaces
        public void OnNavigatedFrom(INavigationParameters parâmetros)
        {
        }
        /// <summary>
        /// Only one branch runs, with priority link, then failed sale id, then filter flag. The
        /// toast texts are set before the event is published, so they are already in place when it
        /// fires.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parâmetros)
        {
            if (parâmetros.ContainsKey("LinkDePagamento"))
            {
                // The value under this key is cast directly to string.
                LinkDePagamento = (string)parâmetros["LinkDePagamento"];
                TextoToast = AppResources.LinkDePagamentoGerado;
                TextoBotãoToast = AppResources.Compartilhar;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
            else if (parâmetros.ContainsKey("IdÚltimaVenda"))
            {
                // The value under this key is cast directly to Guid. This id is what the toast's
                // retry action navigates to.
                IdVendaLinkDePagamento = (Guid)parâmetros["IdÚltimaVenda"];
                TextoToast = AppResources.NãoFoiPossívelGerarLink;
                TextoBotãoToast = AppResources.TentarNovamente;
                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
            else if (parâmetros.ContainsKey("FitroDataSelecionada"))
                await FiltrarRegistrosComDatas();
        }
        /// <summary>
        /// Shares the link if one is present. Otherwise, with a non-empty sale id, it opens that
        /// sale's details. With neither, it does nothing.
        /// </summary>
        private async Task AçãoToastLinkPagamento()
        {
            if (!string.IsNullOrEmpty(LinkDePagamento))
            {
                // The shared text is the resource sentence, a colon, a newline, then the link.
                await _share.RequestAsync($"{AppResources.SegueOLinkDePagamentoDaSuaCompra}: " + $"\n{LinkDePagamento}");
            }
            else if (IdVendaLinkDePagamento != Guid.Empty)
            {
                await _navigationService.NavigateAsync("DetalhesVendaPage",
                                    new NavigationParameters
                                    {
                                        { "IdVendaSelecionada", IdVendaLinkDePagamento }
                                    });
            }
        }

        /// <summary>
        /// Writes both bounds under the keys that InicializarPeríodoDoFiltroParaDataConfigurada
        /// reads, then persists them with SavePropertiesAsync.
        /// </summary>
        private async Task SalvarECarregarDataPeriodo()
        {
            _applicationStore.Properties["DataInicialListaVenda"] = DataInicioPeríodoFiltro;
            _applicationStore.Properties["DataFinalListaVenda"] = DataFimPeríodoFiltro;
            await _applicationStore.SavePropertiesAsync();
        }
        #endregion
    }
}
