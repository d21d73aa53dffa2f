/*
 * Drives the sale registration screen: it holds a cart, offers commands to open product search,
 * change or remove cart items, and move on to PrecoFinalPage, and reacts to navigation results.
 * Each cart change reads ValorOriginalVenda before and after the change, raises a change notice
 * for Carrinho, and publishes both values on AlteraçãoCarrinhoEvent. Initialize clears the
 * repository's carts. OnNavigatedTo then adds a product returned from the search, or reloads the
 * saved cart, which the final price command stores before leaving.
 */
using System.Threading.Tasks;
using Prism.Events;
using Prism.Services;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Repositórios;
using Prism.Mvvm;
using AutoMapper;
using Eldavo.RalveNix.Core.PubSubEvents;
using System.Windows.Input;
using System;
using Xamarin.Forms;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Services;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class RegistroVendaPageViewModel: BindableBase, INavigatedAware, IInitialize
	{
		private readonly INavigationService _navigationService;
		private readonly IEventAggregator _eventAggregator;
		private readonly IPageDialogService _pageDialogService;
		private readonly IMapper _mapper;
		private readonly ICarrinhoRepositório _carrinhoRepositório;
		private CarrinhoViewModel _carrinho;
		public CarrinhoViewModel Carrinho 
		{ 
			get { return _carrinho; }
			set { 
				// Assigning the same instance raises no notice, so in-place changes to the cart
				// must call RaisePropertyChanged themselves, as the handlers below do.
				if (Equals(_carrinho, value))
					return;

				_carrinho = value;

				OnPropertyChanged(nameof(Carrinho));
			}
		}

		
		public ICommand AbrirBuscaProdutosVendaCommand { get; }
		public ICommand NavegarParaPrecoFinalPageCommand { get; }
		public ICommand RemoverProdutoDoCarrinhoCommand { get; }
		public ICommand DiminuirProdutoDoCarrinhoCommand { get; }
		public ICommand AumentarProdutoDoCarrinhoCommand { get; }
		

		public RegistroVendaPageViewModel(
			INavigationService navigationService,
			IEventAggregator eventAggregator,
			IPageDialogService pageDialogService, 
			IMapper mapper,
			ICarrinhoRepositório carrinhoRepositório
		)
        {
			_navigationService = navigationService;
			_eventAggregator = eventAggregator;
			_pageDialogService = pageDialogService;
			_mapper = mapper;
			_carrinhoRepositório = carrinhoRepositório;

			// Starts with an empty cart so bindings and commands never see a null cart before
			// navigation fills it.
			Carrinho = new CarrinhoViewModel();
			AbrirBuscaProdutosVendaCommand = new Command(async () => await NavegarParaBuscaDeProdutos());
			NavegarParaPrecoFinalPageCommand = new Command(async () => await NavegarParaDescontoAcrescimoPage());
			RemoverProdutoDoCarrinhoCommand = new Command<VendaProdutoViewModel>( async (produto) => await RemoverProduto(produto));
			DiminuirProdutoDoCarrinhoCommand = new Command<VendaProdutoViewModel>(async (produto) => await DiminuirProduto(produto));
			AumentarProdutoDoCarrinhoCommand = new Command<VendaProdutoViewModel>(async (produto) => await AumentarProduto(produto));
		}

		private async Task RemoverProduto(VendaProdutoViewModel produto)
        {
			// Removal is the only change that asks for confirmation; choosing Voltar returns false
			// and leaves the cart untouched.
			var result = await _pageDialogService.DisplayAlertAsync("Deseja excluir?", "Essa ação não poderá ser desfeita.", "Excluir", "Voltar");

            if (result)
            {
				// The total is taken before the change so the payload can pair old and new; if it
				// goes from 50 to 30, subscribers get ValorAnterior 50 and ValorAtual 30.
				var valorAnterior = _carrinho.ValorOriginalVenda;
				_carrinho.RemoverProduto(produto);
				// The cart is changed in place, so the setter would not notify; this refreshes
				// bindings to Carrinho.
				RaisePropertyChanged(nameof(Carrinho));
				_eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Publish(new AlteraçãoCarrinhoPayload()
				{
					ValorAnterior = valorAnterior,
					ValorAtual = _carrinho.ValorOriginalVenda
				});
            }
		}

		private async Task DiminuirProduto(VendaProdutoViewModel produto)
        {
			// Same snapshot, change, notify and publish order as removal, with no confirmation.
			var valorAnterior = _carrinho.ValorOriginalVenda;
			_carrinho.DiminuirQuantidade(produto);
			RaisePropertyChanged(nameof(Carrinho));
			_eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Publish(new AlteraçãoCarrinhoPayload()
			{
				ValorAnterior = valorAnterior,
				ValorAtual = _carrinho.ValorOriginalVenda
			});
		}

		private async Task AumentarProduto(VendaProdutoViewModel produto)
		{
			var valorAnterior = _carrinho.ValorOriginalVenda;
			_carrinho.AumentarQuantidade(produto);
			RaisePropertyChanged(nameof(Carrinho));
			_eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Publish(new AlteraçãoCarrinhoPayload()
			{
				ValorAnterior = valorAnterior,
				ValorAtual = _carrinho.ValorOriginalVenda
			});
		}

		private async Task NavegarParaDescontoAcrescimoPage()
		{
			// The cart is saved before navigating, so a later OnNavigatedTo with no selected
			// product can reload it.
			_carrinhoRepositório.SalvarCarrinho(Carrinho);
			await _navigationService.NavigateAsync("PrecoFinalPage", new NavigationParameters{
				{ "Carrinho", Carrinho }
			});
		}

		public async Task NavegarParaBuscaDeProdutos()
		{
			// The search opens modally; its result comes back through OnNavigatedTo parameters.
			await _navigationService.NavigateAsync("BuscaProdutosComponente", useModalNavigation: true, animated: true);
		}
		public void OnNavigatedFrom(INavigationParameters parameters)
		{
			
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			// A cancelled search returns at once, keeping the current cart instead of reloading
			// the saved one.
			if (parameters.GetValueOrDefault<bool>("SeleçãoProdutoDaBuscaCancelada")){
				return;
			}
			var produtoSelecionado = parameters.GetValueOrDefault<BuscaProdutoSelecionado>("BuscaProdutoSelecionado");

			if(produtoSelecionado != null)
            {
				var produto = _mapper.Map<VendaProdutoViewModel>(produtoSelecionado);
				Carrinho.AdicionarProduto(produto);
				// The added product is published so a list view can scroll to it.
				_eventAggregator.GetEvent<ListViewScrollEvent>()
					.Publish(produto);
				RaisePropertyChanged(nameof(Carrinho));
				// Returning here skips the repository reload, which would otherwise replace the
				// cart that was just updated.
				return;
			}
			// With no saved cart, the null result falls back to a new empty cart.
			Carrinho = _carrinhoRepositório.ObterCarrinho() ?? new CarrinhoViewModel();
			

		}
		public void Initialize(INavigationParameters parameters)
		{
			// Prism calls Initialize before the first OnNavigatedTo, so carts already in the
			// repository are cleared before the first reload.
			_carrinhoRepositório.RemoverCarrinhos();
		}
	}
}
