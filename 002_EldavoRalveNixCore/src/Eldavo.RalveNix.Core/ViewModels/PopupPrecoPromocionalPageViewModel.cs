/*
 * Shows a popup that asks whether promotional prices should be applied before a custom catalog is
 * shared. InitializeAsync reads the products and the catalog title from the navigation parameters,
 * then sets the texts and the Yes and No commands. Both commands build the catalog through
 * CriarCatálogo, which sends Produtos and TítuloCatálogoPersonalizado to the catalog service and
 * returns a share link or null. A link opens the system share sheet. A blank result leads to a
 * session check in TokenEstáValido and, if the session is usable, to an error alert. Only the Yes
 * path switches each product to its promotional price first, and only the No path clears the popup
 * stack afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using System.Windows.Input;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Resources;
using Xamarin.Forms;
using Eldavo.RalveNix.Core.Services;
using AutoMapper;
using Xamarin.Essentials.Interfaces;
using Quartz;
using Prism.Services;
using Prism.Logging;
using MvvmHelpers;
using Eldavo.RalveNix.Core.Seguranca;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Infraestrutura;

namespace Eldavo.RalveNix.Core.ViewModels
{
    /// <summary>
    /// Bindable state for the promotional-price popup. The texts, the product list and the Yes and
    /// No commands stay null until InitializeAsync finds the product-list parameter.
    /// </summary>
    public class PopupPrecoPromocionalPageViewModel : BindableBase, IInitializeAsync
    {
        private readonly CatálogoPersonalizadoService _catálogoPersonalizadoService;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _pageDialogService;
        private readonly IMapper _mapper;
        private readonly EldavoAppCenterLogger _logger;
        private readonly IShare _share;
        private readonly IScheduler _scheduler;
        private readonly IUserSession _userSession;

        private ICommand _simCommand;
        private ICommand _nãoCommand;
        private ICommand _nãoMostrarNovamenteCommand;
        private string _titulo;
        private string _texto1;
        private string _textoBotãoSim;
        private string _textoBotãoNão;
        private string _títuloCatálogoPersonalizado;
        private ProdutoViewModel _produto;
        private ObservableRangeCollection<ProdutoViewModel> _produtos;
        /// <summary>
        /// Holds the link returned by CriarCatálogo on the Yes path. A null or blank value means
        /// creation failed.
        /// </summary>
        private string _linkCompartilhamento;

        /// <summary>
        /// Only stores the injected services. Every bindable property starts null and is filled
        /// later by InitializeAsync.
        /// </summary>
        public PopupPrecoPromocionalPageViewModel(INavigationService navigationService,
                                                  CatálogoPersonalizadoService catálogoPersonalizadoService,
                                                  IMapper mapper,
                                                  EldavoAppCenterLogger logger,
                                                  IShare share,
                                                  IScheduler scheduler,
                                                  IPageDialogService pageDialogService,
                                                  IUserSession userSession)
        {
            _navigationService = navigationService;
            _mapper = mapper;
            _logger = logger;
            _share = share;
            _pageDialogService = pageDialogService;
            _scheduler = scheduler;
            _userSession = userSession;

            _catálogoPersonalizadoService = catálogoPersonalizadoService;
        }

        public ICommand SimCommand
        {
            get => _simCommand;
            set
            {
                // A change notification is raised only when a different command instance is
                // assigned, so the same command set twice does not refresh the view.
                if (Equals(_simCommand, value)) return;
                _simCommand = value;
                OnPropertyChanged(nameof(SimCommand));
            }
        }

        public ICommand NãoCommand
        {
            get => _nãoCommand;
            set
            {
                if (Equals(_nãoCommand, value)) return;
                _nãoCommand = value;
                OnPropertyChanged(nameof(NãoCommand));
            }
        }

        public ICommand NãoMostrarNovamenteCommand
        {
            get => _nãoMostrarNovamenteCommand;
            set
            {
                if (Equals(_nãoMostrarNovamenteCommand, value)) return;
                _nãoMostrarNovamenteCommand = value;
                OnPropertyChanged(nameof(NãoMostrarNovamenteCommand));
            }
        }

        public string Titulo
        {
            get => _titulo;
            set
            {
                // Ordinal comparison means only an exact character-for-character match skips the
                // notification. Casing or accent differences count as a change.
                if (string.Equals(_titulo, value, StringComparison.Ordinal)) return;
                _titulo = value;
                OnPropertyChanged(nameof(Titulo));
            }
        }

        public string Texto1
        {
            get => _texto1;
            set
            {
                if (string.Equals(_texto1, value, StringComparison.Ordinal)) return;
                _texto1 = value;
                OnPropertyChanged(nameof(Texto1));
            }
        }

        public string TextoBotãoSim
        {
            get => _textoBotãoSim;
            set
            {
                if (string.Equals(_textoBotãoSim, value, StringComparison.Ordinal)) return;
                _textoBotãoSim = value;
                OnPropertyChanged(nameof(TextoBotãoSim));
            }
        }

        public string TextoBotãoNão
        {
            get => _textoBotãoNão;
            set
            {
                if (string.Equals(_textoBotãoNão, value, StringComparison.Ordinal)) return;
                _textoBotãoNão = value;
                OnPropertyChanged(nameof(TextoBotãoNão));
            }
        }

        public string TítuloCatálogoPersonalizado
        {
            get => _títuloCatálogoPersonalizado;
            set
            {
                if (string.Equals(_títuloCatálogoPersonalizado, value, StringComparison.Ordinal)) return;
                _títuloCatálogoPersonalizado = value;
                OnPropertyChanged(nameof(TítuloCatálogoPersonalizado));
            }
        }

        public ProdutoViewModel Produto
        {
            get => _produto;
            set
            {
                if (Equals(_produto, value)) return;
                _produto = value;
                OnPropertyChanged(nameof(Produto));
            }
        }

        public ObservableRangeCollection<ProdutoViewModel> Produtos
        {
            get => _produtos;
            set
            {
                if (Equals(_produtos, value)) return;
                _produtos = value;
                OnPropertyChanged(nameof(Produtos));
            }
        }

        public string LinkCompartilhamento
        {
            get => _linkCompartilhamento;
            set
            {
                if (string.Equals(_linkCompartilhamento, value, StringComparison.Ordinal)) return;
                _linkCompartilhamento = value;
                OnPropertyChanged(nameof(LinkCompartilhamento));
            }
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // A null parameter set makes the null-conditional yield null, and ?? false turns that
            // into false. A missing key also leaves the popup with no texts and no commands.
            if (parameters?.ContainsKey("ItensCatalógoPersonalizado") ?? false)
            {
                // Either value can come back as the default when its key holds nothing usable.
                // CriarCatálogo then passes it to the service unchanged.
                Produtos = parameters.GetValueOrDefault<ObservableRangeCollection<ProdutoViewModel>>("ItensCatalógoPersonalizado");
                TítuloCatálogoPersonalizado = parameters.GetValueOrDefault<string>("TítuloCatálogoPersonalizado");
                Titulo = "Itens Promocionais";
                Texto1 = "Existe um ou mais itens com valor promocional. Deseja aplicá-lo em seu Catálogo Personalizado?";
                // The commands are created here and not in the constructor, so they exist only
                // when a product list was supplied.
                SimCommand = new Command(async () => await NavegarPeloComandoSim());
                NãoCommand = new Command(async () => await NavegarPeloComandoNão());
                TextoBotãoSim = AppResources.Sim;
                TextoBotãoNão = AppResources.Nao;
            }
        }

        /// <summary>
        /// Shares the catalog with the prices as they arrived, then closes all popups. If creation
        /// fails and the login cannot be restored, it returns early and the popup stays open. If
        /// the session is fine, the failure is shown in an alert and the popups still close.
        /// </summary>
        private async Task NavegarPeloComandoNão()
        {
            var linkCompartilhamento = await CriarCatálogo();
            if (string.IsNullOrWhiteSpace(linkCompartilhamento))
            {
                // A blank link may come from an expired session, so the login is checked, with one
                // retry, before the catalog error is shown. A false result ends the command
                // silently.
                var tokenEstáValido = await TokenEstáValido();
                if (tokenEstáValido == false)
                    return;

                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção,
                                                           AppResources.ErroCompartilharCatálogo,
                                                           AppResources.Ok);
            }
            else
                await _share.RequestAsync(AppResources.VejaEsteCatálogoQueSelecionei + ": " + linkCompartilhamento);

            // Reached after a successful share or after the error alert, never after the early
            // return.
            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Follows the same flow as the No path, except that every product is first switched to its
        /// promotional price, the link is kept in LinkCompartilhamento, and the popup stack is left
        /// as it is at the end.
        /// </summary>
        private async Task NavegarPeloComandoSim()
        {
            // The swap must happen before CriarCatálogo so the service receives the promotional
            // prices. ToList gives a List so ForEach can be called on it.
            Produtos.ToList().ForEach(x => x.TrocarPreçoParaPromoção());
            LinkCompartilhamento = await CriarCatálogo();
            if (string.IsNullOrWhiteSpace(LinkCompartilhamento))
            {
                var tokenEstáValido = await TokenEstáValido();
                if (tokenEstáValido == false)
                    return;

                await _pageDialogService.DisplayAlertAsync(AppResources.Atenção,
                                                           AppResources.ErroCompartilharCatálogo,
                                                           AppResources.Ok);
            }
            else
                await _share.RequestAsync(AppResources.VejaEsteCatálogoQueSelecionei + ": " + LinkCompartilhamento);
        }

        /// <summary>
        /// Returns true at once when ObterEstáLogado reports a session. Otherwise it calls
        /// TentarLogin once and returns the result of a second ObterEstáLogado. Example: first
        /// check false, login works, second check true → true; second check still false → false.
        /// </summary>
        private async Task<bool> TokenEstáValido()
        {
            var primeiroCheckTokenEstáExpirado = await _userSession.ObterEstáLogado();
            if (!primeiroCheckTokenEstáExpirado)
            {
                await _userSession.TentarLogin();

                var segundoCheckTokenEstáExpirado = await _userSession.ObterEstáLogado();

                if (!segundoCheckTokenEstáExpirado)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sends a list copy of Produtos and the title to the service and returns the service's
        /// result. Any exception is reported to the logger and turned into null, which both callers
        /// treat the same as a blank link.
        /// </summary>
        private async Task<string> CriarCatálogo()
        {
            try
            {
                var resultado = await _catálogoPersonalizadoService.CriarCatálogoPersonalizado(Produtos.ToList(), TítuloCatálogoPersonalizado);
                return resultado;
            }
            catch (Exception ex)
            {
                _logger.Report(ex);
                return null;
            }
        }
    }
}
