/*
 * Offers a fixed set of three stock filters as a selectable list and returns that list to the
 * previous page. The constructor prepares the OK command and an empty collection. InitializeAsync
 * then loads the options and marks the one whose Id matches "RadioButtonListEstoqueSelecionado".
 * OK goes back with the whole list under "FiltrosEstoques", so the caller reads EstáSelecionado on
 * each entry.
 */
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Navegação;
using Eldavo.RalveNix.Core.Repositórios;
using AutoMapper;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PopupFiltroEstoqueViewModel : BindableBase, IInitializeAsync
    {
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;

        private ICommand okCommand;
        /// <summary>
        /// Comando do botao Busca
        /// </summary>
        public ICommand OkCommand
        {
            get => okCommand;
            set
            {
                if (Equals(okCommand, value))
                    return;

                okCommand = value;
                RaisePropertyChanged(nameof(OkCommand));
            }
        }

        /// <summary>
        /// The same FiltroEstoqueViewModel instances that are marked in InitializeAsync are the
        /// ones sent back on OK.
        /// </summary>
        private ObservableRangeCollection<FiltroEstoqueViewModel> listaDeEstoques;
        /// <summary>
        /// Lista de Estoques
        /// </summary>
        public ObservableRangeCollection<FiltroEstoqueViewModel> ListaDeEstoques
        {
            get => listaDeEstoques;
            set
            {
                if (Equals(listaDeEstoques, value))
                    return;

                listaDeEstoques = value;
                RaisePropertyChanged(nameof(ListaDeEstoques));
            }
        }
        /// <summary>
        /// Creates the command and an empty collection up front, so bindings see non-null values
        /// before InitializeAsync runs.
        /// </summary>
        public PopupFiltroEstoqueViewModel(
            INavigationService navigationService,
            IMapper mapper
            )
        {
            _navigationService = navigationService;
            _mapper = mapper;

            OkCommand = new Command(async () => await NavegarParaCatalogoPage());
            ListaDeEstoques = new ObservableRangeCollection<FiltroEstoqueViewModel>();


            
        }

        /// <summary>
        /// The options must be loaded before marking, or the Where below would find nothing to
        /// select.
        /// </summary>
        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await CarregaListaDeEstoque();

            if(parameters?.ContainsKey("RadioButtonListEstoqueSelecionado") == true)
            {
                // The explicit cast requires the parameter to be a boxed int; any other type
                // throws. For example, 2 marks "Loja Virtual".
                int  FiltroEstoque = (int)parameters["RadioButtonListEstoqueSelecionado"];

                ListaDeEstoques.Where(x => x.Id == FiltroEstoque)
                    .ForEach(x => { x.EstáSelecionado = true; });
            }
        }

        /// <summary>
        /// Returns with GoBackAsync, passing the full list rather than only the chosen entry.
        /// </summary>
        private async Task NavegarParaCatalogoPage()
        {
            NavigationParameters navigationParameters = new NavigationParameters()
            {
                { "FiltrosEstoques", ListaDeEstoques}
            };
            await _navigationService.GoBackAsync(navigationParameters);
        }

        /// <summary>
        /// Builds the three options with Ids 0, 1 and 2, all unselected, and swaps them in with one
        /// ReplaceRange call.
        /// </summary>
        private async Task CarregaListaDeEstoque()
        {
            var list = new List<FiltroEstoqueViewModel>();

            list.Add(new FiltroEstoqueViewModel()
            {
                EstáSelecionado = false,
                Id = 0,
                NomeEstoque = "Todos"
            });

            list.Add(new FiltroEstoqueViewModel()
            {
                EstáSelecionado = false,
                Id = 1,
                NomeEstoque = "Loja Física"
            });

            list.Add(new FiltroEstoqueViewModel()
            {
                EstáSelecionado = false,
                Id = 2,
                NomeEstoque = "Loja Virtual"
            });

            ListaDeEstoques.ReplaceRange(list);
        }
        /// <summary>
        /// Has no body. All setup happens in the constructor and InitializeAsync.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {

        }
    }
}
