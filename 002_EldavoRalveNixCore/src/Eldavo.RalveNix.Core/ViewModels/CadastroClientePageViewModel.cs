/*
 * Drives a form that creates a client or edits an existing one. Prism calls Initialize before
 * OnNavigatedTo. Initialize reads the edit-mode and modal flags and subscribes to ClienteVM's
 * changes. In edit mode, OnNavigatedTo then loads the client by id, maps it into a fresh
 * ClienteViewModel and moves the subscription to that instance. Each field change re-raises every
 * validation property, and together they enable or disable saving. Saving maps the form back onto
 * the Cliente entity and inserts or updates it. It then triggers a scheduled client synchronizer
 * job and goes back, passing the saved client.
 */
#nullable enable
using AutoMapper;
using Nito.Mvvm;
using Prism.Events;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.Validadores;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class CadastroClientePageViewModel : BindableBase, INavigatedAware, IInitialize
    {
        private readonly IMapper _mapper;
        private readonly IClientesRepositório _clientesRepositório;
        private readonly IFormatoValidador _formatoValidador;
        private readonly INavigationService _navigationService;
        private readonly ICpfValidador _cpfValidador;
        private readonly IDataValidador _dataValidador;
        private readonly IScheduler _scheduler;
        private readonly IEventAggregator _eventAggregator;

        #region Campos privados
        private ClienteViewModel? _clienteVM;
        private Cliente? _cliente;
        private bool _exibirOutrosDados;
        private bool _exibirFormulário;
        private bool _deveExibirSemModal;
        private bool _telaEmModoDeEdição;
        #endregion

        #region Propriedades
        /// <summary>
        /// Derived from TelaEmModoDeEdição; that property's setter raises this name.
        /// </summary>
        public string TítuloDaPágina => TelaEmModoDeEdição ? "Editar Cadastro" : "Cadastrar Cliente";
        public ICommand ToggleVisibilidadeOutrosDadosCommand { get; }
        public ICommand SalvarClienteCommand { get; }
        public ICommand FecharCadastroCommand { get; }
        public ClienteViewModel? ClienteVM
        {
            get => _clienteVM;
            set
            {
                // Every validation property reads ClienteVM, so replacing the instance re-raises
                // them all. The PropertyChanged subscription is not moved here; the navigation
                // methods do that.
                if (_clienteVM == value) return;
                _clienteVM = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(HabilitarBotãoSalvarCliente)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TelefoneCelularVálido)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CPFVálido)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TelefoneResidencialVálido)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(EmailVálido)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CEPVálido)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataAniversárioVálida)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ClienteVM)));
            }
        }

        public Cliente? Cliente
        {
            get => _cliente;
            set
            {
                if (_cliente == value) return;
                _cliente = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Cliente)));
            }
        }
        public bool ExibirOutrosDados
        {
            get => _exibirOutrosDados;
            set
            {
                if (_exibirOutrosDados == value)
                    return;
                _exibirOutrosDados = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExibirOutrosDados)));
            }
        }
        public bool DeveExibirSemModal
        {
            get => _deveExibirSemModal;
            set
            {
                if (_deveExibirSemModal == value)
                    return;
                _deveExibirSemModal = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeveExibirSemModal)));
            }
        }
        public bool TelaEmModoDeEdição
        {
            get => _telaEmModoDeEdição;
            set
            {
                if (_telaEmModoDeEdição == value) return;
                _telaEmModoDeEdição = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TítuloDaPágina)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TelaEmModoDeEdição)));
            }
        }
        public bool HabilitarBotãoSalvarCliente => CamposVálidos();
        /// <summary>
        /// Each field rule treats an empty value as valid, which makes the field optional;
        /// otherwise it delegates to a validator. The ! relies on the constructor having assigned
        /// ClienteVM.
        /// </summary>
        public bool TelefoneCelularVálido =>
            string.IsNullOrEmpty(ClienteVM!.TelefoneCelular) || _formatoValidador.TelefoneCelularVálido(ClienteVM.TelefoneCelular);
        public bool CPFVálido => string.IsNullOrEmpty(ClienteVM!.Cpf) || _cpfValidador.CpfVálido(ClienteVM.Cpf);
        public bool TelefoneResidencialVálido =>
            string.IsNullOrEmpty(ClienteVM!.TelefoneResidencial) || _formatoValidador.TelefoneResidencialVálido(ClienteVM.TelefoneResidencial);
        public bool EmailVálido => string.IsNullOrEmpty(ClienteVM!.Email) || _formatoValidador.EmailVálido(ClienteVM.Email);
        public bool CEPVálido => string.IsNullOrEmpty(ClienteVM!.EndereçoCEP) || _formatoValidador.CEPVálido(ClienteVM.EndereçoCEP);
        /// <summary>
        /// Example: "15/03" splits into "15" and "03", which go to DiaEMêsEstãoVálidos. "15" alone
        /// has one part and fails. In "15/03/1990" the year part is ignored.
        /// </summary>
        public bool DataAniversárioVálida => string.IsNullOrEmpty(ClienteVM!.DataAniversário) || ValidarDataAniversário();

        /// <summary>
        /// Nome is the only field that must be filled. An empty name blocks saving even when every
        /// other rule passes.
        /// </summary>
        private bool CamposVálidos() =>
             ClienteVM != null &&
             TelefoneCelularVálido &&
             CPFVálido &&
             TelefoneResidencialVálido &&
             EmailVálido &&
             CEPVálido &&
             DataAniversárioVálida &&
             !string.IsNullOrEmpty(ClienteVM.Nome);

        #region Evitar lag na descida do campos deslizantes
        /// <summary>
        /// Stays false until OnNavigatedTo finishes, in edit mode after the client has loaded, so
        /// the view can delay showing the form until then.
        /// </summary>
        public bool ExibirFormulário
        {
            get => _exibirFormulário;
            set
            {
                if (_exibirFormulário == value) return;
                _exibirFormulário = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExibirFormulário)));
            }
        }
        #endregion


        #endregion

        #region Construtor 
        public CadastroClientePageViewModel(
            IClientesRepositório clientesRepositório,
            IFormatoValidador formatoValidador,
            INavigationService navigationService,
            IMapper mapper,
            ICpfValidador cpfValidador,
            IDataValidador dataValidador,
            IScheduler scheduler,
            IEventAggregator eventAggregator)
        {
            _clientesRepositório = clientesRepositório;
            _formatoValidador = formatoValidador;
            _mapper = mapper;
            _navigationService = navigationService;
            _cpfValidador = cpfValidador;
            _dataValidador = dataValidador;
            _scheduler = scheduler;
            _eventAggregator = eventAggregator;

            ToggleVisibilidadeOutrosDadosCommand = new Command(() => { ExibirOutrosDados = !ExibirOutrosDados; });

            // Closing without saving goes back with a null ClienteSelecionado, so the previous
            // page receives no client.
            FecharCadastroCommand = new AsyncCommand(async () =>
            {
                await FecharCadastro(null);
            });

            SalvarClienteCommand = new AsyncCommand(async () =>
            {
                await SalvarCliente();
            });

            // Starting instances give the validators and the save mapping objects to work with
            // before any client is loaded.
            ClienteVM = new ClienteViewModel();
            Cliente = new Cliente();
        }
        #endregion

        #region Eventos (INavigationAware) 
        /// <summary>
        /// Detaches the handler so the form stops re-raising validation after leaving. The Id, or
        /// null, is passed on under IdClienteSelecionado for the page being navigated to.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            ClienteVM!.PropertyChanged -= DispararPropertyChangedDosValidadores;
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);
            parameters.Add("IdClienteSelecionado", Cliente?.Id);
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            #nullable disable
            if (TelaEmModoDeEdição)
            {
                // Detaches from the instance that Initialize subscribed to, because that instance
                // is replaced below and must no longer trigger validation.
                ClienteVM!.PropertyChanged -= DispararPropertyChangedDosValidadores;

                // A missing key yields Guid.Empty.
                var idClienteSelecionado = parameters.GetValueOrDefault<Guid>("IdClienteSelecionado");
                Cliente = await _clientesRepositório.ObterCliente(idClienteSelecionado);

                ExibirOutrosDados = true;
                ClienteVM = _mapper!.Map<ClienteViewModel>(Cliente);
                ClienteVM.PropertyChanged += DispararPropertyChangedDosValidadores;
                // The handler ignores its sender and arguments, so the null call simply refreshes
                // validation for the loaded values.
                DispararPropertyChangedDosValidadores(null, null);
            }

            ExibirFormulário = true;
        }

        public void Initialize(INavigationParameters parameters)
        {
            // Missing keys default to false, which means create mode shown as a modal.
            TelaEmModoDeEdição = parameters.GetValueOrDefault<bool>("TelaEmModoDeEdição");
            DeveExibirSemModal = parameters.GetValueOrDefault<bool>("CadastroClienteSemModal");
            ClienteVM!.PropertyChanged += DispararPropertyChangedDosValidadores;
        }
        #endregion

        private async Task SalvarCliente()
        {
            #nullable disable
            // Maps the form onto the existing entity rather than a new object, so in edit mode the
            // loaded Cliente, with its Id, is updated in place.
            Cliente = _mapper.Map(ClienteVM, Cliente);

            // An Id equal to Guid.Empty is treated as a client not yet stored.
            if (Cliente?.Id == Guid.Empty)
            {
                //insert
                await _clientesRepositório.InserirCliente(Cliente);
            }
            else
            {
                //update
                await _clientesRepositório.AtualizarCliente(Cliente);
            }

            // The repository write happens first, so the triggered synchronizer job runs after the
            // change is saved. The page then closes, passing the saved client back.
            await ExecutarSincronizadorDoCliente();
            await FecharCadastro(Cliente);
        }

        private async Task FecharCadastro(Cliente? cliente)
        {
            await _navigationService.GoBackAsync(
                new NavigationParameters
                {
                    { "ClienteSelecionado", cliente }
                });
        }

        private async Task ExecutarSincronizadorDoCliente()
        {
            // Looks up jobs registered in the client synchronizer group and triggers only the
            // first key found.
            var group = GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.Cliente");
            var jobKeys = await _scheduler.GetJobKeys(group);
            await _scheduler.TriggerJob(jobKeys.FirstOrDefault());
        }
        private bool ValidarDataAniversário()
        {
            var data = ClienteVM.DataAniversário.Split('/');
            if (data.Length < 2)
            {
                return false;
            }

            return _dataValidador.DiaEMêsEstãoVálidos(data[0], data[1]);
        }
        /// <summary>
        /// Raises the save-button flag and every field rule, whichever ClienteVM property changed,
        /// because each one is computed on read.
        /// </summary>
        private void DispararPropertyChangedDosValidadores(object sender, PropertyChangedEventArgs e)
        #nullable disable
        {
            RaisePropertyChanged(nameof(HabilitarBotãoSalvarCliente));
            RaisePropertyChanged(nameof(TelefoneCelularVálido));
            RaisePropertyChanged(nameof(CPFVálido));
            RaisePropertyChanged(nameof(TelefoneResidencialVálido));
            RaisePropertyChanged(nameof(EmailVálido));
            RaisePropertyChanged(nameof(CEPVálido));
            RaisePropertyChanged(nameof(DataAniversárioVálida));
        }
    }
}
