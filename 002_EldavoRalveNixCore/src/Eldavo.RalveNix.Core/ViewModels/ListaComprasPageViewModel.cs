/*
 * Backs a purchase list screen. It fetches purchases from the distributor service twenty per page
 * for a date window, maps the DTOs with AutoMapper and exposes them newest first, along with
 * totals for count, items and value. InitializeAsync sets the window to the last thirty days in
 * UTC and loads page 1. The period-search command reloads page 1 for the current dates, and the
 * paging command merges in the next page until UltimaPagina is reached. Both first-page loads
 * reset _páginaAtual and UltimaPagina, which the paging step relies on, and selecting an item
 * navigates to the details page with its IdOrigem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using MvvmHelpers;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Services;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaComprasPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        #region Fields
        private readonly INavigationService _navigationService;
        private readonly IDistribuidorAPIService _distribuidorService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IShare _share;
        private readonly IMapper _mapper;
        private readonly IDeviceService _deviceService;
        private bool _apresentarFiltroPeríodo;
        private DateTime _dataInicioPeríodoFiltro;
        private DateTime _dataFimPeríodoFiltro;
        private string _textoToast;
        private string _textoBotãoToast;
        private string _linkDePagamento;
        private Guid _idCompraConsultoraLinkDePagamento;
        private int _totalCompraConsultoras;
        private int _totalReferencias;
        private decimal _valorTotalCompras;
        private bool _visualizarTotais;
        private int _totalCompras;
        /// <summary>
        /// Created once in the constructor and afterwards only refilled through ReplaceRange, so
        /// views bound to it keep the same instance and ListaVazia never reads a null collection.
        /// </summary>
        private ObservableRangeCollection<CompraConsultora> _compras;
        /// <summary>
        /// Re-entry guard for paging, set and cleared only by PaginaçãoListaComprasAsync.
        /// </summary>
        private bool _buscandoCompras;
        /// <summary>
        /// Loading flag for the view during paging; it is always written through
        /// BeginInvokeOnMainThread.
        /// </summary>
        private bool _buscandoMaisCompras;
        /// <summary>
        /// Total page count from the latest response. Until the first response arrives it is 0, so
        /// a paging trigger computes next page 2 &gt; 0 and returns without fetching.
        /// </summary>
        private int _ultimaPagina;
        private CompraConsultora _compraSelecionada;
        private Command _paginacaoCommand;
        #endregion

        #region ViewModel Properties
        public bool ApresentarFiltroPeríodo
        {
            get => _apresentarFiltroPeríodo;
            set
            {
                // As in the other setters here, an equal value returns early, so no
                // PropertyChanged is raised for unchanged values.
                if (_apresentarFiltroPeríodo == value)
                    return;

                _apresentarFiltroPeríodo = value;
                OnPropertyChanged();
            }
        }
        public DateTime DataInicioPeríodoFiltro
        {
            get => _dataInicioPeríodoFiltro;
            set
            {
                if (DateTime.Equals(_dataInicioPeríodoFiltro, value))
                    return;

                _dataInicioPeríodoFiltro = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
        public string Título
        {
            get => _título;
            set
            {
                if (string.Equals(_título, value, StringComparison.Ordinal))
                    return;

                _título = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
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
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
        public Guid IdCompraConsultoraLinkDePagamento
        {
            get => _idCompraConsultoraLinkDePagamento;
            set
            {
                if (_idCompraConsultoraLinkDePagamento == value)
                    return;

                _idCompraConsultoraLinkDePagamento = value;
                OnPropertyChanged();
            }
        }
        public int TotalCompraConsultoras
        {
            get => _totalCompraConsultoras;
            set
            {
                if (_totalCompraConsultoras == value)
                    return;

                _totalCompraConsultoras = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
        public decimal ValorTotalCompras
        {
            get => _valorTotalCompras;
            set
            {
                if (decimal.Equals(_valorTotalCompras, value))
                    return;

                _valorTotalCompras = value;
                OnPropertyChanged();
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
                OnPropertyChanged();
            }
        }
        public int TotalCompras
        {
            get => _totalCompras;
            set
            {
                if (_totalCompras == value)
                    return;

                _totalCompras = value;
                OnPropertyChanged();
            }
        }
        public ObservableRangeCollection<CompraConsultora> Compras
        {
            get => _compras;
            set
            {
                if (_compras == value)
                    return;

                _compras = value;
                // ListaVazia is computed from this collection, so replacing the instance must also
                // refresh it.
                OnPropertyChanged(nameof(ListaVazia));
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Reads Count of the current instance. The view only sees a new value when Compras is
        /// reassigned or a method raises ListaVazia explicitly.
        /// </summary>
        public bool ListaVazia => Compras.Count == 0;
        public bool BuscandoCompras
        {
            get => _buscandoCompras;
            set
            {
                if (_buscandoCompras == value)
                    return;

                _buscandoCompras = value;
                OnPropertyChanged();
            }
        }
        public bool BuscandoMaisCompras
        {
            get => _buscandoMaisCompras;
            set
            {
                if (_buscandoMaisCompras == value)
                    return;

                _buscandoMaisCompras = value;
                OnPropertyChanged();
            }
        }
        public int UltimaPagina
        {
            get => _ultimaPagina;
            set
            {
                if (_ultimaPagina == value)
                    return;

                _ultimaPagina = value;
                OnPropertyChanged();
            }
        }
        public CompraConsultora CompraSelecionada
        {
            get => _compraSelecionada;
            set
            {
                if (Equals(_compraSelecionada, value))
                    return;

                _compraSelecionada = value;
                OnPropertyChanged();
            }
        }

        public Command<CompraConsultora> ItemSelectedCommand { get; }
        public Command PesquisarRegistrosCommand { get; }
        public Command<PeríodoFiltroEnum> EditarDataFiltroCommand { get; }
        public ICommand ToastLinkPagamentoCommand { get; }
        public Command PaginacaoCommand
        {
            get => _paginacaoCommand;
            set
            {
                if (Equals(_paginacaoCommand, value))
                    return;

                _paginacaoCommand = value;
                OnPropertyChanged();
            }
        }
        public ICommand SelectedCommand => new Command<IList<object>>(async (obj) =>
        {
        });
        #endregion

        #region Variaveis
        /// <summary>
        /// Last page merged into Compras. It starts at 1, and each first-page load sets it back to
        /// 1 so paging resumes at page 2.
        /// </summary>
        private int _páginaAtual = 1;
        private string _título = "Compras Geral";
        #endregion
        #region Constructor
        public ListaComprasPageViewModel(INavigationService navigationService,
                                         IDistribuidorAPIService distribuidorService,
                                         IEventAggregator eventAggregator,
                                         IShare share,
                                         IDeviceService deviceService,
                                         IMapper mapper)
        {
            _navigationService = navigationService;
            _distribuidorService = distribuidorService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _share = share;
            _deviceService = deviceService;
            ApresentarFiltroPeríodo = true;
            // Must exist before any binding reads ListaVazia, which dereferences it.
            Compras = new ObservableRangeCollection<CompraConsultora>();

            ItemSelectedCommand = new Command<CompraConsultora>(async (CompraConsultora) => await NavegarParaDetalhes(CompraConsultora));
            PesquisarRegistrosCommand = new Command(async () => await FiltrarRegistrosComDatas());
            // The command runs an async void method that no caller awaits, so overlapping runs are
            // prevented only by the BuscandoCompras flag.
            PaginacaoCommand = new Command(PaginaçãoListaComprasAsync);
        }
        #endregion
        #region Methods 
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // Must run before the fetch, because the fetch reads the two filter date properties to
            // build the request.
            InicializarPeríodoDoFiltroParaUltimosTrintaDias();
            _páginaAtual = 1;
            var (ComprasConsultora, infoPaginacao) = await BuscarComprasComFiltrosEParametros(_páginaAtual);
            // Totals are shown only when page 1 returned at least one purchase.
            VisualizarTotais = ComprasConsultora.Any();
            AtualizarTotaisDaCompraConsultora(ComprasConsultora);
            AtualizarCompraConsultorasEDisparaPropertyChanged(ComprasConsultora.ToList());
        }

        public void OnNavigatedTo(INavigationParameters parâmetros)
        {

        }
        public void OnNavigatedFrom(INavigationParameters parâmetros)
        {

        }
        private async void PaginaçãoListaComprasAsync()
        {
            // The check and the set both happen before the first await. A trigger arriving while a
            // fetch is pending therefore sees true and returns.
            if (BuscandoCompras)
                return;
            BuscandoCompras = true;
            _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisCompras = true);
            try
            {
                // Any exception from the fetch is caught and discarded, leaving Compras as it was,
                // and finally still clears both flags.
                await BuscarComprasComParametros();
            }
            catch (Exception)
            {
            }
            finally
            {
                BuscandoCompras = false;
                _deviceService.BeginInvokeOnMainThread(() => BuscandoMaisCompras = false);
            }
        }
        private void AtualizarCompraConsultorasEDisparaPropertyChanged(List<CompraConsultora> ComprasConsultora)
        {
            // ReplaceRange keeps the same instance, so the Compras setter never runs. Both
            // property names are raised by hand below so that ListaVazia is re-evaluated.
            Compras.ReplaceRange(ComprasConsultora.OrderByDescending(x => x.DataDaCompra));
            RaisePropertyChanged(nameof(Compras));
            RaisePropertyChanged(nameof(ListaVazia));
        }
        private async Task NavegarParaDetalhes(CompraConsultora CompraConsultora)
        {
            if (CompraConsultora is not null)
            {
                // The details page receives the purchase's IdOrigem under the key
                // "IdCompraSelecionada".
                await _navigationService.NavigateAsync(nameof(Views.DetalhesCompraPage),
                new NavigationParameters
                {
                    { "IdCompraSelecionada", CompraConsultora.IdOrigem },
                });
            }
            // Runs even when the argument is null, so the bound selection is always cleared after
            // a tap.
            CompraSelecionada = null;
        }
        public void AtualizarTotaisDaCompraConsultora(IEnumerable<CompraConsultora> repositorio)
        {
            // Counts only the items passed in. For example, two purchases with TotalItems 3 and 2
            // and ValorTotal 10.50 and 4.50 give 2, 5 and 15.00.
            TotalCompraConsultoras = repositorio.Count();
            TotalReferencias = repositorio.Sum(x => x.TotalItems);
            ValorTotalCompras = repositorio.Sum(a => a.ValorTotal);
        }
        private async Task FiltrarRegistrosComDatas()
        {
            // Always requests page 1 with size 20 for the current window, replacing whatever pages
            // were loaded before.
            var (CompraConsultoraDTO, infoPaginacao) = await _distribuidorService.ObterListaCompras(DataInicioPeríodoFiltro.Date.ToString("yyyy-MM-dd HH:mm:ss"), DataFimPeríodoFiltro.Date.ToString("yyyy-MM-dd HH:mm:ss"), 1, 20);
            var novaListaCompraFiltrada = _mapper.Map<List<CompraConsultora>>(CompraConsultoraDTO.ToList());
            AtualizarCompraConsultorasEDisparaPropertyChanged(novaListaCompraFiltrada);
            VisualizarTotais = novaListaCompraFiltrada.Any();
            AtualizarTotaisDaCompraConsultora(novaListaCompraFiltrada);
            // The new TotalPages and the reset to page 1 below let paging start again from page 2
            // within the new date window.
            UltimaPagina = infoPaginacao.TotalPages;
            _páginaAtual = 1;
        }
        private void InicializarPeríodoDoFiltroParaUltimosTrintaDias()
        {
            // Both bounds come from UTC now. The end is now plus 23 hours 59 minutes, but only its
            // date part reaches the request.
            DataInicioPeríodoFiltro = DateTime.UtcNow.AddDays(-30);
            DataFimPeríodoFiltro = DateTime.UtcNow.AddHours(23).AddMinutes(59);
        }
        private async Task BuscarComprasComParametros()
        {
            // For example, with _páginaAtual 2 and UltimaPagina 3, page 3 is fetched. The next
            // trigger computes 4 > 3 and returns.
            var proximaPagina = _páginaAtual + 1;
            if (proximaPagina > UltimaPagina)
                return;
            var (novasListaCompra, infoPaginacao) = await BuscarComprasComFiltrosEParametros(proximaPagina);

            // On a null or empty page nothing changes and _páginaAtual stays put, so the next
            // trigger asks for the same page again.
            if (novasListaCompra is not null && novasListaCompra.Any())
            {
                // Appends the current items to the new page's collection. This must happen before
                // the replace below, which clears Compras.
                novasListaCompra.AddRange(Compras, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                AtualizarComprasOrdernarPorDataEDisparaPropertyChanged(novasListaCompra);
                // Uses the page number the server reports, not the computed proximaPagina.
                _páginaAtual = infoPaginacao.Page;
                VisualizarTotais = novasListaCompra.Any();
                // Totals now cover every loaded page. For example, pages of 20 and 5 purchases
                // give TotalCompraConsultoras 25.
                AtualizarTotaisDaCompraConsultora(novasListaCompra);
            }
        }

        private async Task<(ObservableRangeCollection<CompraConsultora> novasListaCompra, PaginacaoDTO infoPaginacao)> BuscarComprasComFiltrosEParametros(int pagina)
        {
            // .Date zeroes the time, so both bounds are sent as a day followed by 00:00:00.
            var (compraConsultoraDTO, infoPaginacao) = await _distribuidorService.ObterListaCompras(DataInicioPeríodoFiltro.Date.ToString("yyyy-MM-dd HH:mm:ss"), DataFimPeríodoFiltro.Date.ToString("yyyy-MM-dd HH:mm:ss"), pagina, 20);
            // A null DTO list becomes an empty one, so the mapper yields an empty collection and
            // callers can call Any() on the result.
            if(compraConsultoraDTO == null) 
                compraConsultoraDTO = new List<CompraConsultoraDTO>();
            var novasListaCompra = _mapper.Map<ObservableRangeCollection<CompraConsultora>>(compraConsultoraDTO);
                        
            // Every fetch refreshes UltimaPagina, so the paging limit follows the latest response
            // for the current window.
            UltimaPagina = infoPaginacao.TotalPages;
            return (novasListaCompra, infoPaginacao);
        }

        private void AtualizarComprasOrdernarPorDataEDisparaPropertyChanged(IEnumerable<CompraConsultora> novaListaCompra)
        {
            // Replaces the contents in place with the given items sorted by DataDaCompra, newest
            // first.
            Compras.ReplaceRange(novaListaCompra.OrderByDescending(x => x.DataDaCompra));
            RaisePropertyChanged(nameof(novaListaCompra));
        }
        private void AtualizarComprasEDisparaPropertyChanged(IEnumerable<CompraConsultora> novaListaCompra)
        {
            // Replaces the contents in place, keeping the order of the given sequence without
            // sorting.
            Compras.ReplaceRange(novaListaCompra);
            RaisePropertyChanged(nameof(novaListaCompra));
        }

        #endregion
    }
}
