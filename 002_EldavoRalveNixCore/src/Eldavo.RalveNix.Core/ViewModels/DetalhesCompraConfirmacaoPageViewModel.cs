/*
 * Confirmation screen for the items of a purchase before they are added to the Maleta.
 * InitializeAsync receives a CompraDetalheConsultoraViewModel, preselects each item's full
 * quantity, computes totals and publishes it as DetalheCompra. The user can then change quantities
 * or remove items. Saving adds each pending item to the Maleta repository, records a compra
 * movement for it, marks it as sent and goes back with ExibirPopup. After any change to the item
 * list, AtualizarTotais and AtualizarEDisparaPropertyChanged are called as a pair to refresh
 * totals and bindings.
 */
using Xamarin.Forms;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using Eldavo.RalveNix.Core.Repositórios;
using AutoMapper;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Services;
using Eldavo.RalveNix.Core.Services;
using Quartz;
using System.Linq;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Utils;
using System;
using DryIoc;
using Eldavo.RalveNix.Core.Models;
using Prism;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Resources;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DetalhesCompraConfirmacaoPageViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly IProdutosRepositório _produtosRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMapper _mapper;
        private readonly ICoresLetrasSantosRepositório _coresLetrasSantosRepositório;
        private readonly IDistribuidorAPIService _distribuidorService;
        private readonly IMinhaMaletaMovimentoRepositório _minhaMaletaMovimentoRepositório;
        private readonly IMinhaMaletaRepositório _minhaMaletaRepositório;
        private readonly IMinhaMaletaMovimentoCompraService<MinhaMaletaMovimento, MinhaMaletaMovimentoCompraDTO> _movimentoCompraService;
        private CompraDetalheConsultoraViewModel detalheCompra;
        private int totalPeças;
        private decimal valorTotalCompra;
        private bool contemItens;
        private bool visualizarTotais;
		private bool ignorarExecuçãoNosTestes;
		/// <summary>
		/// Starts true and becomes false during saving once every item has MovimentacaoEnviada set.
		/// </summary>
		private bool habilitarSelecaoDeProdutos = true;
        private bool podeAdicionarNaMaleta = true;
        private string textoToast;
        private ICommand salvarAlteracoesCommand;
        private ICommand excluirProdutoCommand;
        public CompraDetalheConsultoraViewModel DetalheCompra
        {
            get => detalheCompra;
            set => SetProperty(ref detalheCompra, value);
        }
        public int TotalPeças
        {
            get => totalPeças;
            set => SetProperty(ref totalPeças, value);
        }
        public decimal ValorTotalCompra
        {
            get => valorTotalCompra;
            set => SetProperty(ref valorTotalCompra, value);
        }
        public bool ContemItens
        {
            get => contemItens;
            set => SetProperty(ref contemItens, value);
        }

        public bool VisualizarTotais
        {
            get => visualizarTotais;
            set => SetProperty(ref visualizarTotais, value);
        }

		public bool IgnorarExecuçãoNosTestes
		{
			get => ignorarExecuçãoNosTestes;
			set => SetProperty(ref ignorarExecuçãoNosTestes, value);
		}

		public bool HabilitarSelecaoDeProdutos
        {
            get => habilitarSelecaoDeProdutos;
            set => SetProperty(ref habilitarSelecaoDeProdutos, value);
        }

        public bool PodeAdicionarNaMaleta
        {
            get => podeAdicionarNaMaleta;
            set => SetProperty(ref podeAdicionarNaMaleta, value);
        }

        public string TextoToast
        {
            get => textoToast;
            set => SetProperty(ref textoToast, value);
        }

        public ICommand CancelarCommand { get; }

        public ICommand SalvarAlteracoesCommand
        {
            get => salvarAlteracoesCommand;
            set => SetProperty(ref salvarAlteracoesCommand, value);
        }

        public ICommand DiminuirQuantidadeProdutoCommand { get; }

        public ICommand AumentarQuantidadeProdutoCommand { get; }

        public ICommand ExcluirProdutoCommand
        {
            get => excluirProdutoCommand;
            set => SetProperty(ref excluirProdutoCommand, value);
        }
        public DetalhesCompraConfirmacaoPageViewModel(
            INavigationService navigationService,
            IScheduler scheduler,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IProdutosRepositório produtosRepositório,
            IMapper mapper,
            ICoresLetrasSantosRepositório coresLetrasSantosRepositório,
            IDistribuidorAPIService distribuidorService,
            IMinhaMaletaMovimentoRepositório minhaMaletaMovimentoRepositório,
            IMinhaMaletaRepositório minhaMaletaRepositório,
            IMinhaMaletaMovimentoCompraService<MinhaMaletaMovimento, MinhaMaletaMovimentoCompraDTO> movimentoCompraService)
        {
            _scheduler = scheduler;
            _pageDialogService = pageDialogService;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _mapper = mapper;
            _produtosRepositório = produtosRepositório;
            _movimentoCompraService = movimentoCompraService;
            // Gives bindings a non-null object before InitializeAsync replaces it.
            DetalheCompra = new CompraDetalheConsultoraViewModel();


            // Each item command receives the CompraItemConsultoraViewModel of the row it was
            // invoked from. The async lambda is awaited inside Command's synchronous action.
            ExcluirProdutoCommand = new Command<CompraItemConsultoraViewModel>(async (sub) => await ExcluirProduto(sub));

            DiminuirQuantidadeProdutoCommand = new Command<CompraItemConsultoraViewModel>(async (sub) => await DiminuirProduto(sub));

            AumentarQuantidadeProdutoCommand = new Command<CompraItemConsultoraViewModel>(async (sub) => await AumentarProduto(sub));

            CancelarCommand = new Command(async () => await NavegarParaTelaAnterior());

            SalvarAlteracoesCommand = new Command(async () => await SalvarAlteracoesMaleta());

            _coresLetrasSantosRepositório = coresLetrasSantosRepositório;

            _distribuidorService = distribuidorService;

            _minhaMaletaMovimentoRepositório = minhaMaletaMovimentoRepositório;

            _minhaMaletaRepositório = minhaMaletaRepositório;
        }

        /// <summary>
        /// Requires the "ListaItensComprasSelecionadas" parameter with a non-null Itens list, since
        /// ForEach is called on it directly. Every item starts with its whole quantity selected and
        /// flagged as at the maximum. The purchase total is the sum of the item totals, for example
        /// 30.00 + 12.50 = 42.50.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            CompraDetalheConsultoraViewModel Repositorio = parameters.GetValue<CompraDetalheConsultoraViewModel>("ListaItensComprasSelecionadas");

            Repositorio.Itens.ForEach(x =>
            {
                x.QuantidadeSelecionada = x.Quantidade;
                x.QuantidadeMaxAtingida = true;
            });

            Repositorio.ValorTotal = Repositorio.Itens.Sum(x => x.ValorTotal);

            AtualizarTotais(Repositorio);
            AtualizarEDisparaPropertyChanged(Repositorio);
        }

        public async void OnNavigatedFrom(INavigationParameters parameters)
        {
        }


        public async void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// When the same instance is passed back in, SetProperty sees no change and raises nothing,
        /// hence the explicit RaisePropertyChanged calls. OrderByDescending on the bool puts
        /// Selecionavel items first, and a null Itens becomes an empty list.
        /// </summary>
        public void AtualizarEDisparaPropertyChanged(CompraDetalheConsultoraViewModel repositorio)
        {
            if (repositorio != null)
            {
                DetalheCompra = repositorio;
                DetalheCompra.Itens = DetalheCompra.Itens != null ? DetalheCompra.Itens.OrderByDescending(x => x.Selecionavel).ToList() : new List<CompraItemConsultoraViewModel>();
            }
            else
            {
                DetalheCompra = null;
            }

            RaisePropertyChanged(nameof(DetalheCompra));
            RaisePropertyChanged(nameof(ContemItens));
        }

        /// <summary>
        /// TotalPeças sums Quantidade, not QuantidadeSelecionada; items with quantities 2 and 3
        /// give 5 regardless of what is selected. ContemItens and VisualizarTotais are both true
        /// only when there is at least one item.
        /// </summary>
        public void AtualizarTotais(CompraDetalheConsultoraViewModel repositorio)
        {
            TotalPeças = repositorio.Itens == null ? 0 : repositorio.Itens.Sum(x => x.Quantidade);

            ValorTotalCompra = repositorio.Itens.Sum(x => x.ValorTotal);

            ContemItens = repositorio.Itens != null && repositorio.Itens.Any();

            VisualizarTotais = repositorio.Itens != null && repositorio.Itens.Any();
        }

        /// <summary>
        /// With an empty list it only warns and stays on the page. Otherwise, after the loop it
        /// always goes back with ExibirPopup, even if no item qualified.
        /// </summary>
        private async Task SalvarAlteracoesMaleta()
        {
            ContemItens = true;

            if (DetalheCompra.Itens.Count == 0)
            {
                await _pageDialogService.DisplayAlertAsync("Atenção", "Selecione os itens que deseja inserir na maleta.", "OK");
                return;
            }

            for (int i = 0; i < DetalheCompra.Itens.Count; i++)
            {
                // Skips items already sent or with nothing selected, so pressing save again does
                // not add the same item twice.
                if (!DetalheCompra.Itens[i].MovimentacaoEnviada && DetalheCompra.Itens[i].QuantidadeSelecionada > 0)
                {
                    // The Maleta receives QuantidadeSelecionada, while the movement recorded next
                    // is built from Quantidade.
                    _ = await _minhaMaletaRepositório.AdicionarProdutoMinhaMaleta(DetalheCompra.Itens[i].Produto.IdProduto, DetalheCompra.Itens[i].CódigoCompletoProduto, DetalheCompra.Itens[i].QuantidadeSelecionada);

                    await SalvarMovimentoMaleta(DetalheCompra.Itens[i], DetalheCompra.IdDistribuidor, DetalheCompra.IdOrigem, MinhaMaletaTipoMovimentoEnum.compra);

                    if (DetalheCompra.Itens != null && DetalheCompra.Itens.Count > 0)
                    {
                        // Marks the first item whose full code matches; when two items share a
                        // code, that first match is the one flagged.
                        DetalheCompra.Itens.Find(x => x.CódigoCompletoProduto == DetalheCompra.Itens[i].CódigoCompletoProduto).MovimentacaoEnviada = true;
                        HabilitarSelecaoDeProdutos = DetalheCompra.Itens.Any(x => x.MovimentacaoEnviada == false);
                    }

                    // Totals and bindings are refreshed after each item is saved, not once at the
                    // end.
                    AtualizarTotais(DetalheCompra);
                    AtualizarEDisparaPropertyChanged(DetalheCompra);
                }
            }
            await NavegarParaTelaAnterior(true);
        }

        /// <summary>
        /// Loads the whole stored movement list (null is treated as empty), appends at most one
        /// movement and saves the full list back. A movement is added unless one already exists for
        /// the same full code with QuantidadeNova different from item.Quantidade. For example, an
        /// existing entry with QuantidadeNova 3 and an item quantity of 5 blocks the add, while an
        /// existing 5 does not.
        /// </summary>
        public async Task SalvarMovimentoMaleta(CompraItemConsultoraViewModel item, int distributorId, string origemId, MinhaMaletaTipoMovimentoEnum tipoMovimento)
        {
            List<MinhaMaletaMovimento> movimentos = await _minhaMaletaMovimentoRepositório.ObterMovimentos();
            if (movimentos == null) movimentos = new List<MinhaMaletaMovimento>();
            bool produtoJáTeveAlteração = movimentos.Exists(x => x.CodigoProdutoCompleto == item.CódigoCompletoProduto &&
                                                                               x.QuantidadeNova != item.Quantidade);
            if (!produtoJáTeveAlteração)
            {
                // IdOrigem joins both ids with a hyphen, e.g. 12 and "A7" give "12-A7". Both
                // quantities are item.Quantidade, and the date is the device's local date as
                // yyyy-MM-dd.
                movimentos.Add(new MinhaMaletaMovimento()
                {
                    IdOrigem = $"{distributorId}-{origemId}",
                    CodigoProdutoCompleto = item.CódigoCompletoProduto,
                    QuantidadeAnterior = item.Quantidade,
                    QuantidadeNova = item.Quantidade,
                    TipoMovimento = tipoMovimento,
                    DataMovimento = DateTime.Now.ToString("yyyy-MM-dd")
                });
                await _minhaMaletaMovimentoRepositório.SalvarMovimento(movimentos);
            };
        }

        /// <summary>
        /// Only the save path passes true; cancelling and emptying the list go back without the
        /// ExibirPopup parameter.
        /// </summary>
        private async Task NavegarParaTelaAnterior(bool exibirPopup = false)
        {
            if (exibirPopup == true)
            {
                await _navigationService.GoBackAsync(
                    new NavigationParameters
                    {
                        { "ExibirPopup", true }
                    });
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// Checks QuantidadeSelecionada on the passed item but changes the list item with the same
        /// full code. Above zero it decrements and keeps it selected; at zero it only deselects.
        /// ContemItens is set to false on every quantity change, and only AtualizarTotais or a save
        /// sets it back.
        /// </summary>
        private async Task DiminuirProduto(CompraItemConsultoraViewModel sub)
        {
            ContemItens = false;
            var o = DetalheCompra.Itens.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);

            if (sub.QuantidadeSelecionada > 0)
            {
                o.DiminuirQuantidade();
                o.Selecionar(true);
            }
            else
                o.ProdutoSelecionado = false;
        }

        /// <summary>
        /// No upper bound is checked in this method; it increments and selects the list item with
        /// the same full code.
        /// </summary>
        private async Task AumentarProduto(CompraItemConsultoraViewModel sub)
        {
            ContemItens = false;
            var o = DetalheCompra.Itens.FirstOrDefault(x => x.CódigoCompletoProduto == sub.CódigoCompletoProduto);

            o.AumentarQuantidade();
            o.Selecionar(true);
        }

        /// <summary>
        /// Removes the first item with the same full code and refreshes totals and bindings. When
        /// the last item is removed, it goes back without the popup flag.
        /// </summary>
        private async Task ExcluirProduto(CompraItemConsultoraViewModel produto)
        {
            CompraItemConsultoraViewModel produtoSelecionado = DetalheCompra.Itens.FirstOrDefault(x => x.CódigoCompletoProduto == produto.CódigoCompletoProduto);
            DetalheCompra.Itens.Remove(produtoSelecionado);
            AtualizarTotais(DetalheCompra);
            AtualizarEDisparaPropertyChanged(DetalheCompra);

            if (DetalheCompra.Itens.Count == 0)
                await NavegarParaTelaAnterior();
        }
    }
}
