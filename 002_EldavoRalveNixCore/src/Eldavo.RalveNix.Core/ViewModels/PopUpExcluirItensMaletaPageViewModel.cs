/*
 * Drives a confirmation popup whose texts, buttons and actions depend on the integer navigation
 * parameter "TipoPopUpDetalhes". Type 1 deletes the selected bag items and logs a stock movement
 * for each. Type 2 confirms skipping synchronisation. Type 3 removes or restocks the listed items.
 * InitializeAsync runs once with the navigation parameters, fills the bound properties and builds
 * the OK and Cancel commands that point at the private handlers. Those handlers share the Produto
 * list and the injected repositories. Cancel and the successful delete or update paths close the
 * popup stack, while the skip path uses the inherited NavegarParaTutorialOuCatálogo.
 */
using AutoMapper;
using Matcha.BackgroundService;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Seguranca;
using Quartz;
using Quartz.Impl;
using Quartz.Impl.Matchers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using MvvmHelpers;
using Xamarin.Essentials.Interfaces;
using Xamarin.Essentials;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopUpExcluirItensMaletaPageViewModel : NavegarParaTutorialOuCatálogoViewModel, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly ILogger _logger;
        private readonly IScheduler _scheduler;
        private readonly IPageDialogService _pageDialogService;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IPreferences _preferências;
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;
        private readonly IUserSession _userSession;

        /// <summary>
        /// Commands are assigned in InitializeAsync, not in the constructor, so they stay null
        /// until a recognised popup type arrives. The setter raises no notification when the same
        /// instance is assigned again.
        /// </summary>
        private ICommand okCommand;
        /// <summary>
        /// "Comando do botao OK"
        /// </summary>
        public ICommand OkCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value))
                    return;
                okCommand = value;
                OnPropertyChanged(nameof(OkCommand));
            }
        }
        private ICommand cancelarCommand;
        /// <summary>
        /// "Comando do botao Cancelar"
        /// </summary>
        public ICommand CancelarCommand
        {
            get => cancelarCommand;
            set
            {
                if (Equals(cancelarCommand, value))
                    return;
                cancelarCommand = value;
                OnPropertyChanged(nameof(CancelarCommand));
            }
        }
        private ICommand nãoMostrarNovamenteCommand;
        /// <summary>
        /// "Comando de não mostrar Novamente no popUp"
        /// </summary>
        public ICommand NãoMostrarNovamenteCommand
        {
            get => nãoMostrarNovamenteCommand;
            set
            {
                if (Equals(nãoMostrarNovamenteCommand, value))
                    return;
                nãoMostrarNovamenteCommand = value;
                OnPropertyChanged(nameof(NãoMostrarNovamenteCommand));
            }
        }
        private string titulo;
        /// <summary>
        /// "Titulo do Popup"
        /// </summary>
        public string Titulo
        {
            get => titulo;
            set
            {
                // Ordinal comparison means two texts that differ only by case still count as
                // different and raise a notification.
                if (string.Equals(titulo, value, StringComparison.Ordinal))
                    return;
                titulo = value;
                OnPropertyChanged(nameof(Titulo));
            }
        }
        private string subTitulo;
        /// <summary>
        /// "SubTitulo do Popup"
        /// </summary>
        public string SubTitulo
        {
            get => subTitulo;
            set
            {
                if (string.Equals(subTitulo, value, StringComparison.Ordinal))
                    return;
                subTitulo = value;
                OnPropertyChanged(nameof(SubTitulo));
            }
        }
        private string textoMensagem;
        /// <summary>
        /// "Texto da mensagem do Popup"
        /// </summary>
        public string TextoMensagem
        {
            get => textoMensagem;
            set
            {
                if (string.Equals(textoMensagem, value, StringComparison.Ordinal))
                    return;
                textoMensagem = value;
                OnPropertyChanged(nameof(TextoMensagem));
            }
        }
        private string textoBotãoOK;
        /// <summary>
        /// "Texto do botao Ok no Pop Up"
        /// </summary>
        public string TextoBotãoOK
        {
            get => textoBotãoOK;
            set
            {
                if (string.Equals(textoBotãoOK, value, StringComparison.Ordinal))
                    return;
                textoBotãoOK = value;
                OnPropertyChanged(nameof(TextoBotãoOK));
            }
        }
        private string textoBotãoCancelar;
        /// <summary>
        /// "Texto do botao Cancelar no Pop Up"
        /// </summary>
        public string TextoBotãoCancelar
        {
            get => textoBotãoCancelar;
            set
            {
                if (string.Equals(textoBotãoCancelar, value, StringComparison.Ordinal))
                    return;
                textoBotãoCancelar = value;
                OnPropertyChanged(nameof(TextoBotãoCancelar));
            }
        }
        /// <summary>
        /// Holds the bag items passed under "ItemMaletaSelecionado" for types 1 and 3, and the
        /// handlers act on them. The guard compares references, so reassigning the same list
        /// instance does not notify, and changes made inside the list are not announced by this
        /// property.
        /// </summary>
        private List<MinhaMaletaViewModel> produto;
        /// <summary>
        ///Produto selecionado
        /// </summary>
        public List<MinhaMaletaViewModel> Produto
        {
            get => produto;
            set
            {
                if (Equals(produto, value))
                    return;
                produto = value;
                OnPropertyChanged(nameof(Produto));
            }
        }
        /// <summary>
        /// These visibility flags are only ever set to true here. Type 1 turns on details, type 2
        /// the text message, and type 3 details, message and VisualizarSituacao together.
        /// </summary>
        private bool mostrarDetalheDeUmObjeto;
        /// <summary>
        /// "mostrar o detalhe de Um Objeto"
        /// </summary>
        public bool MostrarDetalheDeUmObjeto
        {
            get => mostrarDetalheDeUmObjeto;
            set
            {
                if (mostrarDetalheDeUmObjeto == value)
                    return;
                mostrarDetalheDeUmObjeto = value;
                OnPropertyChanged(nameof(MostrarDetalheDeUmObjeto));
            }
        }
        private bool mostrarMensagemDeTexto;
        /// <summary>
        /// "mostrar a mensagem de texto"
        /// </summary>
        public bool MostrarMensagemDeTexto
        {
            get => mostrarMensagemDeTexto;
            set
            {
                if (mostrarMensagemDeTexto == value)
                    return;
                mostrarMensagemDeTexto = value;
                OnPropertyChanged(nameof(MostrarMensagemDeTexto));
            }
        }

        private string situacao;
        /// <summary>
        ///Situacao 
        /// </summary>
        public string Situacao
        {
            get => situacao;
            set
            {
                if (string.Equals(situacao, value, StringComparison.Ordinal))
                    return;
                situacao = value;
                OnPropertyChanged(nameof(Situacao));
            }
        }

        private bool visualizarSituacao;
        /// <summary>
        /// "Visualizar Situacao"
        /// </summary>
        public bool VisualizarSituacao
        {
            get => visualizarSituacao;
            set
            {
                if (visualizarSituacao == value)
                    return;
                visualizarSituacao = value;
                OnPropertyChanged(nameof(VisualizarSituacao));
            }
        }
        /// <summary>
        /// Only stores dependencies. The base class receives the shared services it needs for
        /// NavegarParaTutorialOuCatálogo, and all popup content is filled in later by
        /// InitializeAsync.
        /// </summary>
        public PopUpExcluirItensMaletaPageViewModel(
            INavigationService navigationService,
            IMapper mapper,
            ILogger logger,
            IScheduler scheduler,
            IMinhaMaletaRepositório minhaMaletaRepositório,
            IPageDialogService pageDialogService,
            IPublicidadesRepositório publicidadesRepositório,
            IPaginaInicialRepositório paginaInicialRepositório,
            EldavoAppStoreLogger appStoreLogger,
            IPreferences preferências,
            IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório,
            IUserSession userSession)
            : base(publicidadesRepositório, paginaInicialRepositório, appStoreLogger, navigationService, preferências)
        {
            _navigationService = navigationService;
            _pageDialogService = pageDialogService;
            _minhaMaletaRepositório = minhaMaletaRepositório;
            _mapper = mapper;
            _logger = logger;
            _scheduler = scheduler;
            _preferências = preferências;
            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;
            _userSession = userSession;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // The null-conditional plus "== true" means a null parameter set or a missing key
            // leaves every property unset, so the popup shows empty texts and null commands.
            if (parameters?.ContainsKey("TipoPopUpDetalhes") == true)
            {
                // The three branches are separate ifs that each read the value again. A single int
                // can match only one of them, and any value other than 1, 2 or 3 sets nothing.
                if (parameters.GetValue<int>("TipoPopUpDetalhes").Equals(1))
                {
                    Produto = parameters.GetValue<List<MinhaMaletaViewModel>>("ItemMaletaSelecionado");
                    Titulo = AppResources.ExcluirItensMaleta;
                    SubTitulo = AppResources.ItensQueSeraoRemovidosDaMaleta;
                    // Each command wraps an async lambda that awaits its handler. Command.Execute
                    // returns to the UI before that awaited work finishes.
                    OkCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoOK();
                    });
                    CancelarCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoCancelar();
                    });
                    TextoBotãoOK = AppResources.Excluir;
                    TextoBotãoCancelar = AppResources.Cancelar;
                    MostrarDetalheDeUmObjeto = true;
                }

                // Type 2 does not touch Produto, so the list stays null and only the message text
                // is shown.
                if (parameters.GetValue<int>("TipoPopUpDetalhes").Equals(2))
                {
                    Titulo = AppResources.PularEstaEtapa;
                    SubTitulo = AppResources.AppSincronizando;
                    TextoMensagem = AppResources.FecharSincronizacao;
                    OkCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoOKFecharSincronização();
                    });
                    CancelarCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoCancelar();

                    });
                    TextoBotãoOK = AppResources.Sim;
                    TextoBotãoCancelar = AppResources.Nao;
                    MostrarMensagemDeTexto = true;
                }

                // Type 3 reuses the same item list as type 1 but wires OK to the remove-or-update
                // handler instead of the full delete.
                if (parameters.GetValue<int>("TipoPopUpDetalhes").Equals(3))
                {
                    Titulo = AppResources.AtualizarEstoqueMaleta;
                    SubTitulo = AppResources.ItensQueSeraoAtualizadosDaMaleta;
                    OkCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoOKExcluirEAtualizar();
                    });
                    CancelarCommand = new Command(async () =>
                    {
                        await NavegarPeloComandoCancelar();

                    });
                    TextoBotãoOK = AppResources.Sim;
                    TextoBotãoCancelar = AppResources.Nao;
                    MostrarMensagemDeTexto = true;
                    MostrarDetalheDeUmObjeto = true;
                    VisualizarSituacao = true;
                    Produto = parameters.GetValue<List<MinhaMaletaViewModel>>("ItemMaletaSelecionado");
                }
            }
        }
        /// <summary>
        /// Closes the popups without writing anything and passes no navigation parameters back.
        /// </summary>
        private async Task NavegarPeloComandoCancelar()
        {
            await _navigationService.ClearPopupStackAsync(null, true);
        }
        /// <summary>
        /// Deletes each item's whole product by ProdutoId, one awaited call at a time, then logs
        /// the movements and closes the popups. With a null or empty list nothing happens and the
        /// popup stays open. If a delete throws, the remaining items and the movement log are
        /// skipped.
        /// </summary>
        private async Task NavegarPeloComandoOK()
        {
            if (Produto is not null && Produto.Count > 0)
            {
                foreach(var prod in Produto)
                {
                    await _minhaMaletaRepositório.ExcluirProdutoCompletoDaMinhaMaleta(prod.ProdutoId);
                }
                // The log is written only after every deletion has completed, and before the
                // popups close.
                await SalvarMovimentoMaleta();
                await _navigationService.ClearPopupStackAsync(new NavigationParameters() , true);                
            }
        }

        private async Task NavegarPeloComandoOKFecharSincronização()
        {
            // Reads the stored flag, which defaults to false. On the first confirmation it stores
            // true and then navigates. When the flag is already true, the command returns without
            // navigating or closing the popup.
            var pularSincronização = _preferências.Get("PularSincronização", defaultValue: false);
            if (!pularSincronização)
            {
                // The flag is stored before navigating, so it stays set even if the navigation
                // that follows fails.
                _preferências.Set("PularSincronização", true);
                await NavegarParaTutorialOuCatálogo();
            }
        }
        /// <summary>
        /// Decides per item by quantity. For example, with items A at 0 and B at 4, A is removed by
        /// CódigoCompletoProduto and B's stock is set to 4. Unlike type 1, this path records no
        /// movement. With a null or empty list, the popup stays open.
        /// </summary>
        private async Task NavegarPeloComandoOKExcluirEAtualizar()
        {
            if (Produto is not null && Produto.Count > 0)
            {
                foreach (var prod in Produto)
                {
                    if (prod.Quantidade == 0)
                    {
                        await _minhaMaletaRepositório.ExcluirProdutoDaMinhaMaleta(prod.CódigoCompletoProduto);
                    }
                    else
                    {
                        await _minhaMaletaRepositório.AtualizarEstoqueNoProdutoDaMaleta(prod.CódigoCompletoProduto,prod.Quantidade);
                    }
                }
                await _navigationService.ClearPopupStackAsync(new NavigationParameters(), true);                
            }
        }

        /// <summary>
        /// Appends one AlterarEstoque movement per Produto item to the stored list and saves the
        /// combined list. For example, 2 stored movements plus 3 items saves 5. It expects Produto
        /// to be non-null, and NavegarPeloComandoOK checks that before calling.
        /// </summary>
        public async Task SalvarMovimentoMaleta()
        {
            var lista = await _minhaMaletaMovimentoRepositório.ObterMovimentos();
            // A null result from the repository is treated as "no movements yet", so the appends
            // below still have a list to add to.
            if (lista is null)
                lista = new List<MinhaMaletaMovimento>();

            foreach (var movimentoNovo in Produto)
            {
                // QuantidadeAnterior is taken from QuantidadeLimite and QuantidadeNova from
                // Quantidade. The date is the local date formatted as year-month-day text.
                lista.Add(new MinhaMaletaMovimento()
                {
                    CodigoProdutoCompleto = movimentoNovo.CódigoCompletoProduto,
                    QuantidadeAnterior = movimentoNovo.QuantidadeLimite,
                    QuantidadeNova = movimentoNovo.Quantidade,
                    TipoMovimento = MinhaMaletaTipoMovimentoEnum.AlterarEstoque,
                    DataMovimento = DateTime.Now.ToString("yyyy-MM-dd"),
                });
            }
            // The whole list, old entries plus new ones, is handed back to the repository.
            await _minhaMaletaMovimentoRepositório.SalvarMovimento(lista);            
        }
    }
}
