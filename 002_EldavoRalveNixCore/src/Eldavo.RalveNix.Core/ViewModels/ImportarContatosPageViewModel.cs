/*
 * Drives the contact-import screen: a command asks the user to confirm, requests contacts
 * permission, then runs the importer while a loading dialog is shown. The loading dialog is opened
 * with a callback that comes back into TratarRetornoLoading. If the user cancels there, they are
 * asked whether to stop the import or keep waiting. The `_terminouImportação` flag is shared
 * between the import run and that callback, so the dialog is not reopened once the import is done.
 * Navigating to and away from the page publishes HabilitarGestoMenuEvent with false and then true,
 * turning the menu gesture off only while this page is shown.
 */
using Prism.Navigation;
using Eldavo.RalveNix.Core.Resources;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Mvvm;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Prism.Services;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Infraestrutura;
using Eldavo.RalveNix.Core.Services;
using System;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Logging;
using Eldavo.RalveNix.Core.PubSubEvents;
using Quartz;
using Eldavo.RalveNix.Core.Utils;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ImportarContatosPageViewModel : BindableBase, INavigatedAware
    {
        private readonly IPermissions _permissions;
        private readonly IPageDialogService _pageDialogService;
        private readonly IPreferences _preferences;
        private readonly EldavoAppCenterLogger _logger;
        private readonly ImportadorDeContatos _importadorDeContatos;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDialogService _dialogService;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Becomes true once ImportarContatos has returned. TratarRetornoLoading reads it to decide
        /// whether to reopen the loading dialog.
        /// </summary>
        private bool _terminouImportação;

        public ImportarContatosPageViewModel(IPermissions permissions,
                                             IPageDialogService pageDialogService,
                                             IPreferences preferences,
                                             EldavoAppCenterLogger logger,
                                             ImportadorDeContatos importadorDeContatos,
                                             IEventAggregator eventAggregator,
                                             IDialogService dialogService,
                                             IScheduler scheduler,
                                             INavigationService navigationService)
        {
            _permissions = permissions;
            _pageDialogService = pageDialogService;
            _preferences = preferences;
            _logger = logger;
            _importadorDeContatos = importadorDeContatos;
            _eventAggregator = eventAggregator;
            _dialogService = dialogService;
            _scheduler = scheduler;
            _navigationService = navigationService;
            // The lambda awaits TentarImportarContatos, which catches every exception itself, so
            // failures do not escape through the command.
            ImportarContatosCommand = new Command(async () => await TentarImportarContatos());
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);
        }


        /// <summary>
        /// Does nothing if the user declines the first alert. A denied permission shows an alert
        /// and ends the method. On success, these steps run in order: import, mark finished,
        /// notify, trigger client synchronizers, store the preference, navigate, and confirm.
        /// </summary>
        private async Task TentarImportarContatos()
        {
            try
            {
                if (await _pageDialogService.DisplayAlertAsync(AppResources.ConfirmaçãoTítuloImportarContatos,
                                                            AppResources.ConfirmaçãoMensagemImportarContatos,
                                                            AppResources.Importar,
                                                            AppResources.Não))
                {
                    // Only PermissionStatus.Granted starts the import. Every other status goes to
                    // the explanatory alert in the else branch.
                    var permissaoLocalizacao = await _permissions.RequestPermissionAsync<ContactsPermission>();

                    if (permissaoLocalizacao == PermissionStatus.Granted)
                    {
                        // ShowDialog does not wait for the dialog to close, so the import below
                        // runs while the dialog is on screen.
                        ExibirLoadingImportação();

                        _importadorDeContatos.ResetarStatusImportação();
                        await _importadorDeContatos.ImportarContatos();

                        // This is set before the remaining awaits. If the user taps "Continuar" on
                        // the cancel prompt after this point, the loading dialog is not shown
                        // again.
                        TerminouImportação = true;

                        _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Publish();

                        await _scheduler.TriggerSincronizadoresCliente();

                        GravarQueUsuáriaJáImportouContatos();

                        // The leading "/" makes this an absolute Prism navigation, which replaces
                        // the navigation stack with RootPage. The success alert below appears only
                        // after that navigation finishes.
                        await _navigationService.NavigateAsync("/RootPage?MenuSelecionado=ListaClientesPage/NavigationPage/ListaClientesPage");
                        await _pageDialogService.DisplayAlertAsync(AppResources.ContatosImportados,
                                                            AppResources.ContatosImportadosComSucesso,
                                                            "OK");

                    }
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync(AppResources.Permissão,
                               AppResources.DiálogoMensagemPermissãoContatosNegada,
                               AppResources.Ok);
                    }
                }
            }
            catch (Exception exception)
            {
                // On any exception the preference is still written and ImportaçãoConcluídaEvent is
                // still published, just as on success. There is no navigation or success alert in
                // this case; the exception is only reported to the logger.
                GravarQueUsuáriaJáImportouContatos();
                _eventAggregator.GetEvent<ImportaçãoConcluídaEvent>().Publish();
                _logger.Report(exception);
            }
        }

        public void GravarQueUsuáriaJáImportouContatos()
        {
            // Stores true under this fixed key in the platform preferences.
            _preferences.Set("UsuáriaJáImportouContatos", true);
        }


        /// <summary>
        /// Proceeds only when the dialog result carries a "CancelouImportação" parameter. A null
        /// result, null parameters or a missing key all make the condition true through `?? true`
        /// or the negation, and the method returns.
        /// </summary>
        private async Task TratarRetornoLoading(IDialogResult dialogResult)
        {
            if (!dialogResult?.Parameters?.ContainsKey("CancelouImportação") ?? true)
            {
                return;
            }

            if (await _pageDialogService.DisplayAlertAsync(AppResources.PararAImportação,
                                                           AppResources.ContatosJáImportadosNãoSerãoExcluídos,
                                                           AppResources.Parar,
                                                           AppResources.Continuar))
            {
                // The user chose "Parar", so the importer is told to stop. Contacts imported so
                // far are kept, as the alert text states.
                _importadorDeContatos.PararImportação();
            }
            else
            {
                // The user chose "Continuar". The dialog was already closed by the cancel, so it
                // is reopened, but only if the import has not finished in the meantime.
                if (!_terminouImportação)
                {
                    ExibirLoadingImportação();
                }
            }
        }


        private void ExibirLoadingImportação()
        {
            // No dialog parameters are passed. The callback runs each time the dialog closes,
            // which allows the cancel, continue and reopen cycle to repeat.
            _dialogService.ShowDialog("ImportaçãoDialog", null, async (result) =>
            {
                await TratarRetornoLoading(result);
            });
        }

        public ICommand ImportarContatosCommand { get; }

        /// <summary>
        /// Bound to the view. It raises PropertyChanged only when the value actually changes.
        /// </summary>
        public bool TerminouImportação
        {
            get => _terminouImportação;
            set
            {
                if (_terminouImportação == value)
                {
                    return;
                }
                _terminouImportação = value;
                OnPropertyChanged(nameof(TerminouImportação));
            }
        }
    }
}
