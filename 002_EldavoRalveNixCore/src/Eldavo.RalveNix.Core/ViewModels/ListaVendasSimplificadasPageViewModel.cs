/*
 * Loads simplified sales for one client or for a date window, shows them newest first and keeps
 * count, product-quantity and value totals in step with the list. InitializeAsync chooses client
 * mode when a non-empty client id is passed; otherwise it queries the window, which defaults to
 * the last thirty days. PesquisarRegistrosCommand reruns the window query with the current dates
 * and refreshes the list and totals. Coming back to the page with a payment link or a last-sale id
 * fills the toast texts and publishes ExibirToastEvent. The toast's button then shares the link or
 * reopens that sale's details.
 */
using MvvmHelpers;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaVendasSimplificadasPageViewModel : 
        BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly INavigationService _navigationService;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IEventAggregator _eventAggregator;
        private readonly IShare _share;
        /// <summary>
        /// Bound to the list's selection; NavegarParaDetalhes sets it back to null after each tap.
        /// </summary>
        private Venda vendaSelecionada;

        /// <summary>
        /// True by default; InitializeAsync turns it off in client mode, where the query does not
        /// use the date window.
        /// </summary>
        private bool apresentarFiltroPeríodo;

        private DateTime dataInicioPeríodoFiltro;
        private DateTime dataFimPeríodoFiltro;
        private ObservableRangeCollection<Venda> vendas;
        /// <summary>
        /// Replaced by the client's name when the list is scoped to one client.
        /// </summary>
        private string título = "Vendas Simplificadas";
        private string textoToast;
        private string textoBotãoToast;
        /// <summary>
        /// Together with IdVendaLinkDePagamento this picks the toast action: a non-empty link is
        /// shared, otherwise a non-empty sale id opens that sale's details.
        /// </summary>
        private string linkDePagamento;
        private Guid idVendaLinkDePagamento;
        /// <summary>
        /// TotalVendas, TotalReferencias and ValorTotalMaleta are only written by
        /// AtualizarTotaisDaVenda, so they always describe the last loaded set.
        /// </summary>
        private int totalVendas;
        private int totalReferencias;
        private decimal valorTotalMaleta;
        /// <summary>
        /// True only when the last query returned at least one sale.
        /// </summary>
        private bool visualizarTotais;

        public Venda VendaSelecionada
        {
            get => vendaSelecionada;
            set
            {
                // Like every setter here, an equal value returns early so no redundant change
                // notification is raised.
                if (Equals(vendaSelecionada, value))
                    return;
                vendaSelecionada = value;
                RaisePropertyChanged(nameof(VendaSelecionada));
            }
        }

        public bool ApresentarFiltroPeríodo
        {
            get => apresentarFiltroPeríodo;
            set
            {
                if (apresentarFiltroPeríodo == value)
                    return;
                apresentarFiltroPeríodo = value;
                RaisePropertyChanged(nameof(ApresentarFiltroPeríodo));
            }
        }


        public DateTime DataInicioPeríodoFiltro
        {
            get => dataInicioPeríodoFiltro;
            set
            {
                if (DateTime.Equals(dataInicioPeríodoFiltro, value))
                    return;
                dataInicioPeríodoFiltro = value;
                RaisePropertyChanged(nameof(DataInicioPeríodoFiltro));
            }
        }

        public DateTime DataFimPeríodoFiltro
        {
            get => dataFimPeríodoFiltro;
            set
            {
                if (DateTime.Equals(dataFimPeríodoFiltro, value))
                    return;
                dataFimPeríodoFiltro = value;
                RaisePropertyChanged(nameof(DataFimPeríodoFiltro));
            }
        }


        /// <summary>
        /// The constructor assigns the collection once; later loads change its contents through
        /// ReplaceRange instead of assigning a new instance.
        /// </summary>
        public ObservableRangeCollection<Venda> Vendas
        {
            get => vendas;
            set
            {
                if (Equals(vendas, value))
                    return;
                vendas = value;
                RaisePropertyChanged(nameof(Vendas));
            }
        }

        public string Título
        {
            get => título;
            set
            {
                // Ordinal comparison, so only an exact character-for-character match counts as
                // unchanged.
                if (String.Equals(título, value, StringComparison.Ordinal))
                    return;
                título = value;
                RaisePropertyChanged(nameof(Título));
            }
        }

        public string TextoToast
        {
            get => textoToast;
            set
            {
                if(string.Equals(textoToast, value, StringComparison.Ordinal))
                    return;
                textoToast = value;
                RaisePropertyChanged(nameof(TextoToast));
            }
        }

        public string TextoBotãoToast
        {
            get => textoBotãoToast;
            set
            {
                if (string.Equals(textoBotãoToast, value, StringComparison.Ordinal))
                    return;
                textoBotãoToast = value;
                RaisePropertyChanged(nameof(TextoBotãoToast));
            }
        }

        public string LinkDePagamento
        {
            get => linkDePagamento;
            set
            {
                if (String.Equals(linkDePagamento, value, StringComparison.Ordinal))
                    return;
                linkDePagamento = value;
                RaisePropertyChanged(nameof(LinkDePagamento));
            }
        }

        public Guid IdVendaLinkDePagamento
        {
            get => idVendaLinkDePagamento;
            set
            {
                if (idVendaLinkDePagamento == value)
                    return;
                idVendaLinkDePagamento = value;
                RaisePropertyChanged(nameof(IdVendaLinkDePagamento));
            }
        }

        public int TotalVendas
        {
            get => totalVendas;
            set
            {
                if (totalVendas == value)
                    return;
                totalVendas = value;
                RaisePropertyChanged(nameof(TotalVendas));
            }
        }

        public int TotalReferencias
        {
            get => totalReferencias;
            set
            {
                if (totalReferencias == value)
                    return;
                totalReferencias = value;
                RaisePropertyChanged(nameof(TotalReferencias));
            }
        }

        public decimal ValorTotalMaleta
        {
            get => valorTotalMaleta;
            set
            {
                if (Decimal.Equals(valorTotalMaleta, value))
                    return;
                valorTotalMaleta = value;
                RaisePropertyChanged(nameof(ValorTotalMaleta));
            }
        }

        public bool VisualizarTotais
        {
            get => visualizarTotais;
            set
            {
                if (visualizarTotais == value)
                    return;
                visualizarTotais = value;
                RaisePropertyChanged(nameof(VisualizarTotais));
            }
        }

        public Command<Venda> ItemSelectedCommand { get; }
        public Command SelecionarDataDoFiltroCommand { get; }

        public Command PesquisarRegistrosCommand { get; }

        public Command<PeríodoFiltroEnum> EditarDataFiltroCommand { get; }
        /// <summary>
        /// Executed by the toast button; what it does depends on the state OnNavigatedTo left
        /// behind.
        /// </summary>
        public ICommand ToastLinkPagamentoCommand { get; }


        public ListaVendasSimplificadasPageViewModel(
            INavigationService navigationService,
            IVendasRepositório vendasRepositório,
            IEventAggregator eventAggregator,
            IShare share
            )
        {
            _navigationService = navigationService;
            _vendasRepositório = vendasRepositório;
            _eventAggregator = eventAggregator;
            _share = share;

            // Filter is visible unless InitializeAsync later finds a client id.
            ApresentarFiltroPeríodo = true;
            Vendas = new ObservableRangeCollection<Venda>();

            // Each command wraps an async method, so Execute returns before the awaited work
            // finishes.
            ItemSelectedCommand = new Command<Venda>(async (venda) => await NavegarParaDetalhes(venda));

            PesquisarRegistrosCommand = new Command(async () => await FiltrarRegistrosComDatas());

            ToastLinkPagamentoCommand = new Command(async () => await AçãoToastLinkPagamento());
        }




        public async Task InitializeAsync(INavigationParameters parameters)
        {
          
            // A null parameter set gives a null id, and GetValueOrDefault turns that into
            // Guid.Empty, which selects the date-window branch.
            IEnumerable<Venda> vendasDoBanco = null;

            Guid? clienteSelecionado = parameters?.GetValueOrDefault<Guid?>("IdClienteSelecionado");

            // The window is set even in client mode so that a later search still has valid dates.
            InicializarPeríodoDoFiltroParaUltimosTrintaDias();

            if (clienteSelecionado.GetValueOrDefault() != Guid.Empty)
            {
                vendasDoBanco = await _vendasRepositório.ObterVendasDoCliente(clienteSelecionado.Value, TipoVendaEnum.VendaSimplificada);

                ApresentarFiltroPeríodo = false;

                // Safe to dereference here because a non-empty id could only have come from a
                // non-null parameter set.
                Título = parameters.GetValueOrDefault<string>("NomeClienteSelecionado");
            }
            else
            {
                vendasDoBanco = await _vendasRepositório.ObterVendasNoPeríodo(DataInicioPeríodoFiltro, DataFimPeríodoFiltro, TipoVendaEnum.VendaSimplificada);
            }

            // The result is enumerated several times (Any, the totals and the sort), so the
            // repository's sequence must be re-enumerable.
            VisualizarTotais = vendasDoBanco.Any();

            AtualizarTotaisDaVenda(vendasDoBanco);

            AtualizarVendasEDisparaPropertyChanged(vendasDoBanco);
        }

        public void OnNavigatedFrom(INavigationParameters parâmetros)
        {
        }

        public void OnNavigatedTo(INavigationParameters parâmetros)
        {
            // A payment link takes precedence: the early return means IdÚltimaVenda is ignored
            // when both keys are present.
            if (parâmetros.ContainsKey("LinkDePagamento"))
            {
                // The cast throws if the value is not a string.
                LinkDePagamento = (string)parâmetros["LinkDePagamento"];

                TextoToast = AppResources.LinkDePagamentoGerado;
                TextoBotãoToast = AppResources.Compartilhar;

                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();

                return;
            }

            if (parâmetros.ContainsKey("IdÚltimaVenda"))
            {
                IdVendaLinkDePagamento = (Guid)parâmetros["IdÚltimaVenda"];
                // Clearing the link makes the toast button take the retry branch rather than the
                // share branch.
                LinkDePagamento = null;

                TextoToast = AppResources.NãoFoiPossívelGerarLink;
                TextoBotãoToast = AppResources.TentarNovamente;

                _eventAggregator.GetEvent<ExibirToastEvent>().Publish();
            }
        }

        private async Task AçãoToastLinkPagamento()
        {
            if (!String.IsNullOrEmpty(LinkDePagamento))
            {
                // Shared text is the localized prefix, a colon and a newline, followed by the
                // link.
                await _share.RequestAsync($"{AppResources.SegueOLinkDePagamentoDaSuaCompra}: \n{LinkDePagamento}");
            }
            else if (IdVendaLinkDePagamento != Guid.Empty)
            {
                INavigationParameters parâmetros = new NavigationParameters();
                parâmetros.Add("IdVendaSelecionada", IdVendaLinkDePagamento);
                // Retry passes only the sale id, unlike NavegarParaDetalhes, which also passes the
                // Venda object as VendaEdicao.
                await _navigationService.NavigateAsync("DetalhesVendasSimplificadasPage", parâmetros);
            }
        }

        /// <summary>
        /// A null sale skips navigation, but the selection is still cleared.
        /// </summary>
        private async Task NavegarParaDetalhes(Venda venda)
        {
            if (venda != null)
            {
                var parâmetros = new NavigationParameters();
                parâmetros.Add("IdVendaSelecionada", venda.Id);
                parâmetros.Add("VendaEdicao", venda);

                await _navigationService.NavigateAsync($"DetalhesVendasSimplificadasPage", parâmetros);
            }

            VendaSelecionada = null;
        }

        public void AtualizarTotaisDaVenda(IEnumerable<Venda> repositorio)
        {
            TotalVendas = repositorio.Count();
            // Null quantities are skipped by the nullable Sum, so sales with 3, null and 2
            // products give 5.
            TotalReferencias = repositorio.Sum(x => x.QuantidadeProdutos).GetValueOrDefault();
            // Decimal sum of each sale's total, e.g. 10.50 and 4.50 give 15.00; an empty set gives
            // 0.
            ValorTotalMaleta = repositorio.Sum(a => a.ValorTotal);
        }

        private void InicializarPeríodoDoFiltroParaUltimosTrintaDias()
        {
            // Both bounds are midnight of UTC dates, with the start exactly thirty days before the
            // end.
            DataInicioPeríodoFiltro = DateTime.UtcNow.Date.AddDays(-30);
            DataFimPeríodoFiltro = DateTime.UtcNow.Date;
        }

        private void AtualizarVendasEDisparaPropertyChanged(IEnumerable<Venda> vendasDoBanco)
        {
            // Sorting by DataVenda descending puts the newest sale first, and ReplaceRange swaps
            // the contents in one batch.
            Vendas.ReplaceRange(vendasDoBanco.OrderByDescending(x => x.DataVenda));
            // The instance has not changed, so the property setter would not notify; this raises
            // the notification explicitly.
            RaisePropertyChanged(nameof(Vendas));
        }

        /// <summary>
        /// Same query as the window branch of InitializeAsync, except that the list is refreshed
        /// before the totals; it uses the dates even when the page was opened for a client.
        /// </summary>
        private async Task FiltrarRegistrosComDatas()
        {
            var vendasDoBanco = await _vendasRepositório.ObterVendasNoPeríodo(DataInicioPeríodoFiltro, DataFimPeríodoFiltro, TipoVendaEnum.VendaSimplificada);
            AtualizarVendasEDisparaPropertyChanged(vendasDoBanco);
            VisualizarTotais = vendasDoBanco.Any();
            AtualizarTotaisDaVenda(vendasDoBanco);
        }
    }
}
