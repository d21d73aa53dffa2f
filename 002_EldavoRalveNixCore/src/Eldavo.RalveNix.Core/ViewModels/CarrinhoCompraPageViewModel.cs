/*
 * Shows the saved shopping cart, lets the user change or remove its items, and sends the cart
 * either as a reservation request to a store or to a web checkout in the browser. InitializeAsync
 * loads the stored cart, looks up stock for its products in one batch, and wraps each stored item
 * in a SubprodutoViewModel held in Carrinho. Each edit follows the same order: read the old total,
 * change the collection or item, save every item back through the repository, refresh the computed
 * bindings, then publish the old and new totals to other listeners. Whether reservation is offered
 * is fetched once and then read from preferences.
 */
using AutoMapper;
using MvvmHelpers;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Bound to the cart page; Prism calls InitializeAsync when the page is navigated to, and the
    /// commands below drive every change to the cart.
    /// </summary>
    public class CarrinhoCompraPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        public CarrinhoCompraPageViewModel(
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IMapper mapper,
            ICarrinhoCompraRepositório carrinhoRepositório,
            IDadosEstoqueService dadosEstoqueService,
            IGeradorDeImagensDoProduto geradorDeImagensDoProdutoService,
            IBrowser browser,
            IPreferences preferences,
            IEldavoAPIService eldavoAPIService,
            IUserSession userSession,
            IConsultoraAPIService consultoraAPIService)
        {
            // Services are stored for use by the commands and by InitializeAsync, which reads
            // Carrinho, so the collection must exist before any of them run.
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _mapper = mapper;
            _carrinhoRepositório = carrinhoRepositório;
            _preferences = preferences;
            _eldavoAPIService = eldavoAPIService;
            // Its token is passed to the batch stock query in InitializeAsync, so cancelling this
            // source signals that query.
            cancellationTokenEstoque = new CancellationTokenSource();
            _userSession = userSession;
            _consultoraAPIService = consultoraAPIService;

            Carrinho = new ObservableRangeCollection<SubprodutoViewModel>();

            // Each command wraps an async method; the command itself returns as soon as the method
            // reaches its first await.
            DiminuirProdutoDoCarrinhoCommand = new Command<SubprodutoViewModel>(async (sub) => await DiminuirProduto(sub));
            AumentarProdutoDoCarrinhoCommand = new Command<SubprodutoViewModel>(async (sub) => await AumentarProduto(sub));
            RemoverProdutoDoCarrinhoCommand = new Command<SubprodutoViewModel>(async (sub) => await RemoverItemCarrinho(sub));
            RemoverTodosProdutoDoCarrinhoCommand = new Command(async () => await RemoverTodosItensCarrinho());
            NavegarParaCheckoutVtexCommand = new Command(async () => await NavegarCheckoutVtex());
            ReservarPedidoCommand = new Command(async () => await ReservarPedido());

            _dadosEstoqueService = dadosEstoqueService;
            _geradorDeImagensDoProdutoService = geradorDeImagensDoProdutoService;
            _browser = browser;
            // Starts enabled; ReservarPedido turns it off while a request is in progress.
            DesbloquearBotaoReserva = true;
        }

        /// <summary>
        /// Turns off the reserve button for the whole run and turns it back on in finally, so it is
        /// enabled again on success, decline, failure or exception. The distributor is fetched
        /// before the confirmation, so a failed lookup also ends in the error alert.
        /// </summary>
        private async Task ReservarPedido()
        {
            DesbloquearBotaoReserva = false;
            try
            {
                var distribuidor = await _consultoraAPIService.ObterDistribuidor();
                if (await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Seu pedido de reserva será encaminhado para a Loja " + distribuidor.Loja + "!\n                                                                                             Tem certeza que deseja continuar com a reserva?", AppResources.Sim, AppResources.Não))
                {
                    // The typed text, as returned by the prompt, becomes the order's observation.
                    var observacao = await _pageDialogService.DisplayPromptAsync(AppResources.Atenção, "Digite sua observação", "OK", "Cancel");
                    var pedidoReserva = new PedidoReserva { CNPJ = distribuidor.CNPJ, RazaoSocial = distribuidor.RazaoSocial, Observacao = observacao, InfoLoja = distribuidor.Loja };
                    pedidoReserva.Itens = new List<PedidoReservaItem>();
                    foreach (var item in Carrinho)
                    {
                        // Each cart entry becomes one reservation line with its unit price and
                        // quantity; a full product code that is not a number makes long.Parse
                        // throw, which lands in the catch below.
                        pedidoReserva.Itens.Add(new PedidoReservaItem { CodigoProdutoCompleto = long.Parse(item.CódigoCompletoProduto), PrecoSugerido = item.Carrinho.PreçoUnitário, Quantidade = item.Carrinho.Quantidade });
                    }
                    if (await _eldavoAPIService.CriarPedidoReservaConsultora(pedidoReserva))
                    {
                        // After a successful send, the cart is emptied and saved, and navigation
                        // returns to the root page.
                        await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Sua reserva foi enviada com sucesso para a loja Eldavo " + distribuidor.Loja + ".\n                                                                                        Você receberá uma cópia pelo e-mail " + await _userSession.ObterEmail() + ". Em breve nossa equipe entrará em contato para finalizar seu pedido.", AppResources.Ok);
                        await RemoverTodosItens();
                        await _navigationService.GoBackToRootAsync();
                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Ops! Tivemos algum problema no envio da sua reserva!\n                                                                                             Não se preocupe você pode tentar mais tarde.", AppResources.Ok);
                    }
                }
            }
            catch (Exception)
            {
                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Ops! Tivemos algum problema no envio da sua reserva!\n                                                                                             Não se preocupe você pode tentar mais tarde.", AppResources.Ok);
            }
            finally
            {
                DesbloquearBotaoReserva = true;
            }
        }

        /// <summary>
        /// The first call asks the API and stores both a "checked" flag and the answer in
        /// preferences; later calls read the stored answer without calling the API.
        /// </summary>
        private async Task ConsultaPermissãoReservaPedido()
        {
            var capture = _preferences.Get("ConsultaPermissãoPedidoReserva", false);
            if (!capture)
            {
                var retorno = await _eldavoAPIService.ObterPermissãoPedidoReserva();
                _preferences.Set("ConsultaPermissãoPedidoReserva", true);
                _preferences.Set("ResultadoPermissãoPedidoReserva", retorno);

                PermissãoResevarPedido = retorno;
                // The setter already raises this when the value changes; raising it again also
                // refreshes the binding when the value stays the same.
                RaisePropertyChanged(nameof(PermissãoResevarPedido));
            }
            else
            {
                var permissao = _preferences.Get("ResultadoPermissãoPedidoReserva", false);
                PermissãoResevarPedido = permissao;
                RaisePropertyChanged(nameof(PermissãoResevarPedido));

            }
        }

        /// <summary>
        /// Asks for confirmation first; cancelling leaves the cart untouched.
        /// </summary>
        private async Task RemoverTodosItensCarrinho()
        {
            if (await _pageDialogService.DisplayAlertAsync(AppResources.Atenção, "Tem certeza que deseja remover todos os produtos do carrinho?", AppResources.Ok, AppResources.Cancelar))
            {
                await RemoverTodosItens();
            }
        }

        /// <summary>
        /// Clears the collection and saves the now empty list. Clear does not go through the
        /// Carrinho setter, so the computed properties are raised here by hand. The event then
        /// reports, for example, ValorAnterior 150 and ValorAtual 0.
        /// </summary>
        private async Task RemoverTodosItens()
        {
            var valorAnterior = TotalCarrinho;
            Carrinho.Clear();
            await _carrinhoRepositório.SalvarCarrinho(Carrinho.Select(x => x.Carrinho).ToList());
            RaisePropertyChanged(nameof(ListaPreenchida));
            RaisePropertyChanged(nameof(ListaVazia));
            RaisePropertyChanged(nameof(TotalCarrinho));
            RaisePropertyChanged(nameof(TotalItens));

            _eventAggregator.GetEvent<AlteraçãoCarrinhoCompraEvent>().Publish(new AlteraçãoCarrinhoCompraPayload
            {
                ValorAnterior = valorAnterior,
                ValorAtual = TotalCarrinho
            });
        }

        /// <summary>
        /// Joins each item's ItemVtex value with ";" and appends fixed campaign parameters to form
        /// the cc query value, then opens the page in the system preferred browser with its title
        /// shown. An empty cart yields a cc value holding only the appended parameters.
        /// </summary>
        private async Task NavegarCheckoutVtex()
        {
            var cv = String.Join(";", this.Carrinho.Select(x => x.Carrinho.ItemVtex()));
            cv = cv + "&utm_campaign=ralvenix-eldavo&utm_medium=app&cl=1";
            await _browser.OpenAsync($"http://loja.example/Sistema/401?cc={cv}", new BrowserLaunchOptions { LaunchMode = BrowserLaunchMode.SystemPreferred, TitleMode = BrowserTitleMode.Show });
        }
        /// <summary>
        /// Removes one entry, saves the rest and reports the change. For example, a 100 total with
        /// a 30 entry removed publishes ValorAnterior 100 and ValorAtual 70.
        /// </summary>
        private async Task RemoverItemCarrinho(SubprodutoViewModel sub)
        {
            var valorAnterior = TotalCarrinho;
            Carrinho.Remove(sub);
            await _carrinhoRepositório.SalvarCarrinho(Carrinho.Select(x => x.Carrinho).ToList());
            RaisePropertyChanged(nameof(ListaPreenchida));
            RaisePropertyChanged(nameof(ListaVazia));
            RaisePropertyChanged(nameof(TotalCarrinho));
            RaisePropertyChanged(nameof(TotalItens));
            _eventAggregator.GetEvent<AlteraçãoCarrinhoCompraEvent>().Publish(new AlteraçãoCarrinhoCompraPayload
            {
                ValorAnterior = valorAnterior,
                ValorAtual = TotalCarrinho
            });
        }
        /// <summary>
        /// Lowers the item's quantity by one through the item itself; the saved list and the
        /// published totals reflect whatever the item's PrecoTotal becomes.
        /// </summary>
        private async Task DiminuirProduto(SubprodutoViewModel sub)
        {
            var valorAnterior = TotalCarrinho;
            sub.DiminuirQuantidadeCarrinho(1);
            await _carrinhoRepositório.SalvarCarrinho(Carrinho.Select(x => x.Carrinho).ToList());
            RaisePropertyChanged(nameof(ListaPreenchida));
            RaisePropertyChanged(nameof(ListaVazia));
            RaisePropertyChanged(nameof(TotalCarrinho));
            RaisePropertyChanged(nameof(TotalItens));
            _eventAggregator.GetEvent<AlteraçãoCarrinhoCompraEvent>().Publish(new AlteraçãoCarrinhoCompraPayload
            {
                ValorAnterior = valorAnterior,
                ValorAtual = TotalCarrinho
            });
        }

        /// <summary>
        /// Raises the quantity by passing the item's current unit price, promotion price and
        /// promotion end date back to it, so the item computes its new total from the same pricing
        /// it already holds.
        /// </summary>
        private async Task AumentarProduto(SubprodutoViewModel sub)
        {
            var valorAnterior = TotalCarrinho;
            sub.AumentarQuantidadeCarrinho(sub.Carrinho.PreçoUnitário, sub.Carrinho.PreçoPromoção, sub.Carrinho.DataTerminoPromocao);
            await _carrinhoRepositório.SalvarCarrinho(Carrinho.Select(x => x.Carrinho).ToList());
            RaisePropertyChanged(nameof(ListaPreenchida));
            RaisePropertyChanged(nameof(ListaVazia));
            RaisePropertyChanged(nameof(TotalCarrinho));
            RaisePropertyChanged(nameof(TotalItens));
            _eventAggregator.GetEvent<AlteraçãoCarrinhoCompraEvent>().Publish(new AlteraçãoCarrinhoCompraPayload
            {
                ValorAnterior = valorAnterior,
                ValorAtual = TotalCarrinho
            });
        }

        #region Propriedades
        private ObservableRangeCollection<SubprodutoViewModel> _carrinho;
        /// <summary>
        /// Replacing the whole collection raises every property derived from it; adding to or
        /// removing from the existing collection does not, which is why each cart method raises
        /// them itself.
        /// </summary>
        public ObservableRangeCollection<SubprodutoViewModel> Carrinho
        {
            get => _carrinho;
            set
            {
                if (Equals(_carrinho, value))
                    return;
                _carrinho = value;

                RaisePropertyChanged(nameof(TotalCarrinho));
                RaisePropertyChanged(nameof(TotalItens));
                RaisePropertyChanged(nameof(ListaPreenchida));
                RaisePropertyChanged(nameof(ListaVazia));
                RaisePropertyChanged(nameof(Carrinho));
            }
        }
        /// <summary>
        /// Sum of every entry's PrecoTotal; 0 for an empty cart.
        /// </summary>
        public decimal TotalCarrinho => Carrinho.Sum(x => x.Carrinho.PrecoTotal);
        /// <summary>
        /// Counts entries and total pieces; entries with quantities 3 and 2 give "Referências: 2 -
        /// Peças: 5".
        /// </summary>
        public string TotalItens => $"Referências: {Carrinho.Count()} - Peças: {Carrinho.Sum(x => x.Carrinho.Quantidade)}";
        public bool ListaPreenchida => Carrinho.Any();

        private bool _permissãoResevarPedido;
        /// <summary>
        /// Raises the inverse property as well, so both bindings change together.
        /// </summary>
        public bool PermissãoResevarPedido
        {
            get => _permissãoResevarPedido;
            set
            {
                if (_permissãoResevarPedido == value)
                    return;

                _permissãoResevarPedido = value;

                RaisePropertyChanged(nameof(PermissãoSemResevarPedido));
                RaisePropertyChanged(nameof(PermissãoResevarPedido));
            }
        }

        public bool PermissãoSemResevarPedido => !PermissãoResevarPedido;

        private string _textoToast;
        public string TextoToast
        {
            get => _textoToast;
            set
            {
                if (string.Equals(_textoToast, value))
                    return;

                _textoToast = value;
                RaisePropertyChanged(nameof(TextoToast));
            }
        }

        private bool _desbloquearBotaoReserva;
        public bool DesbloquearBotaoReserva
        {
            get => _desbloquearBotaoReserva;
            set
            {
                if (_desbloquearBotaoReserva == value)
                    return;
                _desbloquearBotaoReserva = value;
                RaisePropertyChanged(nameof(DesbloquearBotaoReserva));
            }
        }
        public bool ListaVazia => !ListaPreenchida;

        public ICommand NavegarParaCheckoutVtexCommand { get; }

        public ICommand ReservarPedidoCommand { get; }

        public ICommand RemoverProdutoDoCarrinhoCommand { get; }

        public ICommand RemoverTodosProdutoDoCarrinhoCommand { get; }

        public ICommand DiminuirProdutoDoCarrinhoCommand { get; }

        public ICommand AumentarProdutoDoCarrinhoCommand { get; }
        /// <summary>
        /// Created once per view model, so every load of this instance shares the same source.
        /// </summary>
        public CancellationTokenSource cancellationTokenEstoque;
        #endregion

        #region ReadOnlyProperties
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _pageDialogService;
        private readonly IMapper _mapper;
        private readonly ICarrinhoCompraRepositório _carrinhoRepositório;
        private readonly IDadosEstoqueService _dadosEstoqueService;
        private readonly IGeradorDeImagensDoProduto _geradorDeImagensDoProdutoService;
        private readonly IEldavoAPIService _eldavoAPIService;
        private readonly IConsultoraAPIService _consultoraAPIService;
        private readonly IBrowser _browser;
        private readonly IPreferences _preferences;
        private readonly IUserSession _userSession;
        #endregion
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Clears first so that a repeated initialization does not add the stored items a second
        /// time. Permission is settled before the cart is built. When the repository returns null,
        /// the cart stays empty.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            Carrinho.Clear();
            await ConsultaPermissãoReservaPedido();
            var carrinho = await _carrinhoRepositório.ObterCarrinho();

            if (carrinho != null)
            {
                List<long> produtosId = carrinho.Select(x => x.ProdutoId).ToList();

                // One batch call for all product ids instead of one call per item.
                var resultadoEstoque = await _dadosEstoqueService.ObterDadosDoEstoqueEmLote(produtosId, cancellationTokenEstoque.Token, true);

                List<SubprodutoEstoqueViewModel> resultadoEstoqueSubproduto = new List<SubprodutoEstoqueViewModel>();
                // Each product's result holds a list of per-subproduct stock entries; flattening
                // them allows a direct lookup by subproduct code below.
                resultadoEstoque.ForEach(s =>
                {
                    resultadoEstoqueSubproduto.AddRange(s.EstoqueDistribuidorSubproduto);
                });

                foreach (var item in carrinho)
                {
                    // Tamanho takes the two characters at positions 6 and 7 of the full product
                    // code; Estoque is null when no stock entry has the item's subproduct code.
                    Carrinho.Add(new SubprodutoViewModel(_geradorDeImagensDoProdutoService)
                    {
                        CódigoSubproduto = item.CódigoSubproduto,
                        CódigoCompletoProduto = item.CódigoCompletoProduto,
                        Tamanho = item?.CódigoCompletoProduto.Substring(6, 2),
                        Estoque = resultadoEstoqueSubproduto.FirstOrDefault(x => x.CódigoSubproduto == item.CódigoSubproduto),
                        Carrinho = item
                    });
                }
                // Add does not go through the Carrinho setter, so the derived bindings are
                // refreshed once after the loop.
                RaisePropertyChanged(nameof(ListaPreenchida));
                RaisePropertyChanged(nameof(ListaVazia));
                RaisePropertyChanged(nameof(TotalCarrinho));
                RaisePropertyChanged(nameof(TotalItens));
            }
        }
    }
}
