/*
 * Shows one message chosen by id. On navigation it takes the id from the parameters, fetches the
 * message through the API service and wraps its HTML body in a mobile-viewport page for a WebView.
 * It then records the message as read if it was not yet viewed. MensagemIdSelecionado drives the
 * fetch, while Mensagem, HtmlSource and TituloMensagem receive the result for the view.
 * ObterMensagem must finish before GravarMensagemComoLida is considered, because the Viewed check
 * reads the freshly loaded Mensagem.
 */
using System;
using System.Windows.Input;
using Nito.Mvvm;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Eldavo.RalveNix.Core.Models.DTOs;
using Eldavo.RalveNix.Core.Services;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class MensagemPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        #region Attributtes

        private readonly IConnectivity _connectivity;
        private readonly IConsultoraAPIService _consultoraAPIService;
        private readonly INavigationService _navigationService;
        private readonly IBrowser _browser;
        private readonly IPreferences _preferências;

        private int _mensagemIdSelecionado;
        private string _tituloMensagem;
        private bool _processandoNavegação;
        private HtmlWebViewSource _htmlSource;
        private ICommand _selecionarMensagemCommand;
        private MensagemDTO _mensagem;

        #endregion Attributtes

        #region Properties

        public int MensagemIdSelecionado
        {
            get => _mensagemIdSelecionado;
            set
            {
                if (_mensagemIdSelecionado == value)
                    return;

                _mensagemIdSelecionado = value;
                RaisePropertyChanged(nameof(MensagemIdSelecionado));
            }
        }

        public string TituloMensagem
        {
            get => _tituloMensagem;
            private set
            {
                if (string.Equals(_tituloMensagem, value, StringComparison.Ordinal))
                    return;

                _tituloMensagem = value;
                RaisePropertyChanged(nameof(TituloMensagem));
            }
        }

        private bool ProcessandoNavegação
        {
            get => _processandoNavegação;
            set
            {
                if (_processandoNavegação == value)
                    return;

                _processandoNavegação = value;
                RaisePropertyChanged(nameof(ProcessandoNavegação));
            }
        }

        public HtmlWebViewSource HtmlSource
        {
            get => _htmlSource;
            private set
            {
                if (Equals(_htmlSource, value))
                    return;

                _htmlSource = value;
                RaisePropertyChanged(nameof(HtmlSource));
            }
        }

        public ICommand SelecionarMensagemCommand
        {
            get => _selecionarMensagemCommand;
            private set
            {
                if (Equals(_selecionarMensagemCommand, value))
                    return;

                _selecionarMensagemCommand = value;
                RaisePropertyChanged(nameof(SelecionarMensagemCommand));
            }
        }

        public AsyncCommand FecharPublicidadeCommand { get; }

        public AsyncCommand BloquearPublicidadeCommand { get; }

        public DelegateCommand NavegarMensagemCommand { get; }

        public MensagemDTO Mensagem
        {
            get => _mensagem;
            set
            {
                if (Equals(_mensagem, value))
                    return;

                _mensagem = value;
                RaisePropertyChanged(nameof(Mensagem));
            }
        }

        #endregion Properties

        #region Construtor

        public MensagemPageViewModel(INavigationService navigationService,
                                     IPreferences preferências,
                                     IConnectivity connectivity,
                                     IConsultoraAPIService consultoraAPIService,
                                     IBrowser browser)
        {
            // Starts with an empty DTO so that if the fetch yields nothing, the Viewed check in
            // OnNavigatedTo still reads this instance rather than null.
            Mensagem = new MensagemDTO();

            _connectivity = connectivity;
            _navigationService = navigationService;
            _preferências = preferências;
            _consultoraAPIService = consultoraAPIService;
        }

        #endregion

        #region INavigationAware

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // The parameter is read only while the id is zero or negative, so an id already set
            // survives later navigations back to this page.
            if (MensagemIdSelecionado <= 0)
                MensagemIdSelecionado = parameters.GetValue<int>("MensagemIdSelecionado");

            // An id still zero or less after the lookup skips both the fetch and the mark-as-read
            // step.
            if (MensagemIdSelecionado > 0)
            {
                await ObterMensagem();

                // Only unread messages are reported as read. When the fetch returned nothing,
                // Mensagem keeps its earlier value and that instance is checked instead.
                if (!Mensagem.Viewed)
                    await GravarMensagemComoLida();
            }
        }

        #endregion

        #region Métodos

        public async System.Threading.Tasks.Task ObterMensagem()
        {
            // The type pattern also filters out a null result, leaving Mensagem, HtmlSource and
            // the title unchanged.
            if (await _consultoraAPIService.ObterMensagemPeloId(MensagemIdSelecionado) is MensagemDTO mensagem)
            {
                Mensagem = mensagem;
                // Removes every exact target="_blank" attribute so links in the body are not
                // marked to open a new window; other spellings, such as single quotes, are left as
                // they are.
                var mensagemSemTargetBlank = mensagem.Body.Replace("target=\"_blank\"", string.Empty);
                // Wraps the body in a full document whose viewport meta ties the width to the
                // device and disables zoom, so the WebView renders it at phone scale.
                string responsive_html = @"<html><head><meta name=""viewport"" content=""width = device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no"" /></head><body>" + "<div class=\"item\">" + mensagemSemTargetBlank + "</div></body></html>";

                // The setter raises its change event before Html is filled in, which is why
                // HtmlSource is raised again below once the content is set.
                HtmlSource = new HtmlWebViewSource();
                HtmlSource.Html = responsive_html;
                // Falls back to an empty string so the bound title is not null after a successful
                // load.
                TituloMensagem = mensagem.Title ?? "";
                // Raised explicitly because the setter stays silent when Equals considers the new
                // DTO equal to the old one.
                RaisePropertyChanged(nameof(Mensagem));
                RaisePropertyChanged(nameof(HtmlSource));
            }
        }

        /// <summary>
        /// Uses MensagemIdSelecionado rather than Mensagem, so the id must already be set when this
        /// is called.
        /// </summary>
        public async System.Threading.Tasks.Task GravarMensagemComoLida()
        {
            await _consultoraAPIService.GravarMensagemLida(MensagemIdSelecionado);
        }

        #endregion
    }
}
