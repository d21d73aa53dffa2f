/*
 * Starts a new promotion. The create command opens the product search modally. When navigation
 * returns here with a chosen product, OnNavigatedTo maps it to ProdutoViewModel and opens the
 * promotion page with it. A cancelled search or a return without parameters does nothing.
 */
using AutoMapper;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListaPromocoesPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        public ICommand CriarNovaPromoçãoCommand { get; }

        public ListaPromocoesPageViewModel(INavigationService navigationService, IMapper mapper)
        {
            _navigationService = navigationService;
            _mapper = mapper;
            CriarNovaPromoçãoCommand = new Command(async () => await NavegarParaBuscaDeProdutos());
        }

        public async Task NavegarParaBuscaDeProdutos()
        {
            await _navigationService.NavigateAsync("BuscaProdutosComponente", useModalNavigation: true);
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            if (parameters == null)
                return;

            // The search was closed without a choice, so no promotion page is opened.
            if (parameters.GetValueOrDefault<bool>("SeleçãoProdutoDaBuscaCancelada"))
            {
                return;
            }

            var produtoSelecionado = parameters.GetValueOrDefault<BuscaProdutoSelecionado>("BuscaProdutoSelecionado");
            if (produtoSelecionado != null)
            {
                var produto = _mapper.Map<ProdutoViewModel>(produtoSelecionado);
                var navigationParameters = new NavigationParameters
                {
                    { "ProdutoSelecionado", produto }
                };
                // The product is passed under "ProdutoSelecionado", and the navigation starts
                // without being awaited.
                _navigationService.NavigateAsync("PromocaoPage", navigationParameters);
            }
        }
    }
}
