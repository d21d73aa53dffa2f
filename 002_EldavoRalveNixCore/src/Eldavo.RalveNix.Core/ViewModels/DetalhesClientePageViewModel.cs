/*
 * Shows one client's details with their completed sales, and lets the user open the client's sales
 * list, edit the client or deactivate the record. On arrival it publishes false on
 * HabilitarGestoMenuEvent. It then loads the client from a Cliente passed in the navigation
 * parameters or, failing that, by id from the clients repository. Leaving publishes true. Loading
 * maps the entity to ClienteViewModel with AutoMapper and attaches its sales. All three commands
 * read ClienteViewModel, so they depend on a load having completed first.
 */
using Nito.Mvvm;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.Generic;
using Prism.Commands;
using Eldavo.RalveNix.Core.Repositórios;
using System.Threading.Tasks;
using Eldavo.RalveNix.Core.Models;
using AutoMapper;
using Eldavo.RalveNix.Core.Models.Enums;
using Eldavo.RalveNix.Core.Utils;
using System.Linq;
using Eldavo.RalveNix.Core.PubSubEvents;
using Quartz;
using Eldavo.RalveNix.Core.Resources;
using System;
using Prism.Services;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class DetalhesClientePageViewModel : BindableBase, INavigatedAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IClientesRepositório _clientesRepositório;
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        private readonly IVendasRepositório _vendasRepositório;
        private readonly IScheduler _scheduler;
        private readonly IPageDialogService _pageDialogService;
        private ClienteViewModel clienteViewModel;
        private AsyncCommand navegarParaVendasCommand;
        private AsyncCommand excluirCadastroCommand;

        /// <summary>
        /// Null until the first load in OnNavigatedTo finishes; every command dereferences it, so
        /// it must be set before any of them runs.
        /// </summary>
        public ClienteViewModel ClienteViewModel
        {
            get => clienteViewModel;
            set => SetProperty(ref clienteViewModel, value);
        }

        public AsyncCommand NavegarParaVendasCommand
        {
            get => navegarParaVendasCommand;
            set => SetProperty(ref navegarParaVendasCommand, value);
        }

        public DelegateCommand EditarClienteCommand { get; }



        public AsyncCommand ExcluirCadastroCommand
        {
            get => excluirCadastroCommand;
            set => SetProperty(ref excluirCadastroCommand, value);
        }


        public DetalhesClientePageViewModel(
            IEventAggregator eventAggregator,
            IClientesRepositório clientesRepositório,
            INavigationService navigationService,
            IMapper mapper, IVendasRepositório vendasRepositório, IScheduler scheduler, IPageDialogService pageDialogService)
        {
            _eventAggregator = eventAggregator;
            _clientesRepositório = clientesRepositório;
            _navigationService = navigationService;
            _mapper = mapper;
            _vendasRepositório = vendasRepositório;
            _scheduler = scheduler;
            _pageDialogService = pageDialogService;

            NavegarParaVendasCommand = new AsyncCommand(async () => await NavegarParaVendas());

            // Opens the registration page in edit mode without a modal, passing only the client's
            // Id. The task returned by NavigateAsync is discarded because DelegateCommand takes a
            // synchronous action.
            EditarClienteCommand = new DelegateCommand(() => _navigationService.NavigateAsync("CadastroClientePage",
                new NavigationParameters
                {
                    { "TelaEmModoDeEdição", true },
                    { "CadastroClienteSemModal", true },
                    { "IdClienteSelecionado", this.ClienteViewModel.Id },
                }));

            ExcluirCadastroCommand = new AsyncCommand(async () => await ExcluirCadastro());
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Reverses the false published in OnNavigatedTo, so the menu gesture is off only while
            // this page is shown.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        /// <summary>
        /// Runs on every arrival, including a return from a child page. A passed Cliente always
        /// forces a reload. Without one, the id lookup runs only while nothing is loaded, so coming
        /// back from editing or the sales list keeps the data already shown.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            Cliente ClienteSelecionado = null;
            Cliente cliente = parameters.GetValue<Cliente>("ClienteSelecionado");

            if (cliente != null)
            {
                ClienteSelecionado = cliente;
                await CarregarClienteComSuasVendas(ClienteSelecionado);
            }
            else
            {
                if (ClienteViewModel == null)
                {
                    // When the key is absent this yields Guid.Empty.
                    Guid ClienteId = parameters.GetValueOrDefault<Guid>("IdClienteSelecionado");
                    var clienteRepositorio = await _clientesRepositório.ObterCliente(ClienteId);
                    ClienteSelecionado = clienteRepositorio;
                    await CarregarClienteComSuasVendas(ClienteSelecionado);
                }
            }
        }

        private async Task NavegarParaVendas()
        {
            await _navigationService.NavigateAsync("ListaVendasPage",
                new NavigationParameters
                {
                    { "IdClienteSelecionado", this.ClienteViewModel.Id },
                    { "NomeClienteSelecionado", this.ClienteViewModel.Nome },
                });
        }

        /// <summary>
        /// AutoMapper builds a new ClienteViewModel, so the setter raises a change. Vendas is
        /// filled only after that notification, which is why the property is raised again at the
        /// end for bindings that read through ClienteViewModel.
        /// </summary>
        private async Task CarregarClienteComSuasVendas(Cliente cliente)
        {
            ClienteViewModel = _mapper.Map<ClienteViewModel>(cliente);
            // Only sales of type VendaCompleta are attached.
            var vendas = await _vendasRepositório.ObterVendasDoCliente(cliente.Id, TipoVendaEnum.VendaCompleta);
            ClienteViewModel.Vendas = vendas.ToList();
            RaisePropertyChanged("ClienteViewModel");
        }

        private async Task ExcluirCadastro()
        {
            // True when the user taps the Excluir button, false for Não.
            bool tipoQuerDeVendaNaoCompletaExcluir = await _pageDialogService.DisplayAlertAsync(
                        AppResources.ConfirmaçãoTítuloExcluirCadastro,
                        AppResources.ConfirmaçãoMensagemExcluirCadastro,
                        AppResources.Excluir,
                        AppResources.Não);

            if (!tipoQuerDeVendaNaoCompletaExcluir)
                return;

            // The entity is re-read from the repository instead of being mapped back from the view
            // model. It is then inactivated, not deleted, and saved before the synchronizers are
            // triggered, so they see the inactive state. Going back happens last.
            Cliente cliente = await _clientesRepositório.ObterCliente(ClienteViewModel.Id);
            cliente.Inativar();
            await _clientesRepositório.AtualizarCliente(cliente);

            // Envia o Cliente pra API
            await _scheduler.TriggerSincronizadoresCliente();

            await _navigationService.GoBackAsync();
        }
    }
}
