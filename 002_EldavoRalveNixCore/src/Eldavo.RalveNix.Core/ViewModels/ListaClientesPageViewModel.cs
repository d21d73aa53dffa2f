/*
 * View model for the client list page. Each time the page is navigated to, it may first offer a
 * one-time import of device contacts, then reload the logged-in user's clients into the bound
 * collection. Two stored preference flags control whether the offer appears. While the import
 * runs, a loading dialog is shown; its close callback can stop the importer or reopen the dialog.
 * When the import succeeds, a completion event is published and the scheduler triggers the client
 * synchronizers. The commands navigate to the register, detail and search pages, passing
 * navigation parameters.
 */
using MvvmHelpers;
using Nito.Mvvm;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Services.Dialogs;
using Quartz;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Eldavo.RalveNix.Core.Services;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels {
   public class ListaClientesPageViewModel : BindableBase, INavigatedAware {
      private readonly IClientesRepositório _clientesRepositório;
      private readonly INavigationService _navigationService;
      private readonly IPermissions _permissions;
      private readonly IPageDialogService _pageDialogService;
      private readonly IPreferences _preferences;
      private readonly IScheduler _scheduler;
      private readonly EldavoAppCenterLogger _logger;
      private readonly ImportadorDeContatos _importadorDeContatos;
      private readonly IEventAggregator _eventAggregator;
      private readonly IDialogService _dialogService;

      private ObservableRangeCollection<Cliente> _clientes;
      /// <summary>
      /// The view binds to one collection instance; reloads replace its contents through
      /// ReplaceRange instead of assigning a new collection, so the setter stays private.
      /// </summary>
      public ObservableRangeCollection<Cliente> Clientes {
         get => _clientes;
         private set {
            if (Equals(_clientes, value))
               return;

            _clientes = value;
            OnPropertyChanged(nameof(Clientes));
         }
      }

      private Cliente _clienteSelecionado;
      /// <summary>
      /// Setting the same client again is ignored by the Equals check, so NavegarParaDetalhes
      /// clears this afterwards, letting a later tap on that client register as a change.
      /// </summary>
      public Cliente ClienteSelecionado {
         get => _clienteSelecionado;
         set {
            if (Equals(_clienteSelecionado, value))
               return;

            _clienteSelecionado = value;
            OnPropertyChanged(nameof(ClienteSelecionado));
         }
      }

      public Command<Cliente> ItemSelectedCommand { get; }

      public AsyncCommand AdicionarClienteCommand { get; }

      public AsyncCommand BuscarClientesCommand { get; }

      private bool _terminouImportação;
      /// <summary>
      /// Set to true once the importer returns; TratarRetornoLoading reads it to avoid reopening
      /// the loading dialog after the import has already finished.
      /// </summary>
      public bool TerminouImportação {
         get => _terminouImportação;
         set {
            if (_terminouImportação == value)
               return;
            _terminouImportação = value;
            OnPropertyChanged(nameof(TerminouImportação));
         }
      }

      /// <summary>
      /// If either of these two flags is true, TentarImportarContatos returns without asking, so
      /// the offer is shown at most until one of them is stored.
      /// </summary>
      public bool ImportarContatosJáFoiExibido => _preferences.Get("ImportarContatosJáFoiExibido", false);

      public bool ContatosJáForamImportados => _preferences.Get("UsuáriaJáImportouContatos", false);

      public void GravarImportarContatosFoiExibido() => _preferences.Set("ImportarContatosJáFoiExibido", true);

      public void GravarQueUsuáriaJáImportouContatos() => _preferences.Set("UsuáriaJáImportouContatos", true);

      public ListaClientesPageViewModel(IClientesRepositório clienteRepositório, INavigationService navigationService, IPermissions permissions,
                                        IPageDialogService pageDialogService, IPreferences preferences, IScheduler scheduler,
                                        EldavoAppCenterLogger logger, ImportadorDeContatos importadorDeContatos, IEventAggregator eventAggregator,
                                        IDialogService dialogService) {
         _clientesRepositório = clienteRepositório;
         _navigationService = navigationService;
         _permissions = permissions;
         _pageDialogService = pageDialogService;
         _preferences = preferences;
         _scheduler = scheduler;
         _logger = logger;
         _importadorDeContatos = importadorDeContatos;
         _eventAggregator = eventAggregator;
         _dialogService = dialogService;
         Clientes = new ObservableRangeCollection<Cliente>();
         AdicionarClienteCommand = new AsyncCommand(() => NavegarParaCadastroCliente());

         // Command fires on every selection change, including the reset to null, which is why
         // NavegarParaDetalhes tolerates a null client.
         ItemSelectedCommand = new Command<Cliente>(async (cliente) => await NavegarParaDetalhes(cliente));

         BuscarClientesCommand = new AsyncCommand(() => NavegarParaBuscaClientes());
      }

      private async Task NavegarParaDetalhes(Cliente cliente) {
         // A null client, such as the one from clearing the selection, skips navigation but still
         // resets the selection.
         if (cliente is not null) {
            await _navigationService.NavigateAsync(nameof(Views.DetalhesClientePage), new NavigationParameters { { "IdClienteSelecionado", cliente.Id } });
         }

         ClienteSelecionado = null;
      }

      private async Task NavegarParaCadastroCliente() => await _navigationService.NavigateAsync(nameof(Views.CadastroClientePage), new NavigationParameters { { "CadastroClienteSemModal", true } });

      private async Task NavegarParaBuscaClientes() => await _navigationService.NavigateAsync(nameof(Views.BuscaClientesPage), new NavigationParameters { { "PáginaAnterior", nameof(Views.ListaClientesPage) } });


      public void OnNavigatedFrom(INavigationParameters parameters) {

      }

      /// <summary>
      /// The import step is awaited before the list is loaded. Once a flag is stored, later visits
      /// go straight to the reload.
      /// </summary>
      public async void OnNavigatedTo(INavigationParameters parameters) {
         await TentarImportarContatos();
         await CarregarDadosCliente();
      }

      private async Task TentarImportarContatos() {
         try {
            if (ImportarContatosJáFoiExibido || ContatosJáForamImportados) {
               return;
            }

            var importarContatosPermissãoConfirmada = await _pageDialogService.DisplayAlertAsync(AppResources.ConfirmaçãoTítuloImportarContatos,
                                                                                                AppResources.ConfirmaçãoMensagemImportarContatos,
                                                                                                AppResources.Importar, AppResources.Não);
            // Declining stores only the "shown" flag, which is still enough to suppress the offer
            // on later visits.
            if (importarContatosPermissãoConfirmada) {
               var status = await _permissions.RequestPermissionAsync<ContactsPermission>();

               // On denial no flag is written, so the confirmation is offered again on the next
               // navigation to this page.
               if (status == PermissionStatus.Granted) {
                  // ShowDialog is not awaited; the dialog stays up while the import runs, and its
                  // result is handled later in TratarRetornoLoading.
                  ExibirLoadingImportação();
                  // The importer's status is reset before each run, so a stop requested in an
                  // earlier run does not end this one at once.
                  _importadorDeContatos.ResetarStatusImportação();
                  await _importadorDeContatos.ImportarContatos();

                  // Flags are stored only after the event is published and synchronization has
                  // been triggered; a failure before that point lands in the catch block.
                  TerminouImportação = true;
                  _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Publish();
                  await _scheduler.TriggerSincronizadoresCliente();

                  GravarImportarContatosFoiExibido();
                  GravarQueUsuáriaJáImportouContatos();
               }
               else {
                  await _pageDialogService.DisplayAlertAsync(AppResources.Permissão,
                                                             AppResources.DiálogoMensagemPermissãoContatosNegada,
                                                             AppResources.Ok);
               }

            }
            else {
               GravarImportarContatosFoiExibido();
            }
         }
         catch (Exception ex) {
            _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Publish();
            GravarImportarContatosFoiExibido();
            GravarQueUsuáriaJáImportouContatos();
            _logger.Report(ex, null);
         }
      }

      private async Task CarregarDadosCliente() {
         var clientes = await _clientesRepositório.ObterTodosClientesDoUsuárioLogado();

         // The list is replaced on every visit, so clients added elsewhere appear when the user
         // returns to this page.
         Clientes.ReplaceRange(clientes);
      }

      private async Task TratarRetornoLoading(IDialogResult dialogResult) {
         // The null-conditional chain turns a missing result or missing parameters into null,
         // which is not true, so any dialog close without the cancel key is ignored.
         if (dialogResult?.Parameters?.ContainsKey("CancelouImportação") != true)
            return;

         var cancelarImportação = await _pageDialogService.DisplayAlertAsync(AppResources.PararAImportação, 
                                                                             AppResources.ContatosJáImportadosNãoSerãoExcluídos,
                                                                             AppResources.Parar, AppResources.Continuar);
         // Example: the user taps cancel, then chooses Continue while contacts are still
         // importing; TerminouImportação is false, so the loading dialog reopens. If the import
         // finished in the meantime, nothing reopens.
         if (cancelarImportação) {
            _importadorDeContatos.PararImportação();
         } else if (!TerminouImportação) {
            ExibirLoadingImportação();
         }
      }

      private void ExibirLoadingImportação() {
         // Each reopen passes the same callback again, so the cancel-and-confirm cycle can repeat
         // any number of times.
         _dialogService.ShowDialog(nameof(Views.ImportaçãoDialog), null, async result => await TratarRetornoLoading(result));
      }


   }
}
