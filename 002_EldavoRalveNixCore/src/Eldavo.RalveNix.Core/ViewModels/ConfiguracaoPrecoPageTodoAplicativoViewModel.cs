/*
 * Edits a single price adjustment that applies to the whole application, with a percentage and a
 * monetary amount, each entered as a magnitude plus a sign. CarregarPreçoDoBanco reads the stored
 * configuration through the repository and splits each signed value into a magnitude and an
 * operator on GrupoSelecionado. It also records the loaded magnitudes as the previous values, and
 * it runs both on InitializeAsync and on every OnNavigatedTo. The sign commands only switch
 * operators. SalvarConfiguraçãoPreço asks for confirmation, rebuilds signed values, saves them
 * with null family and group codes, reloads, and navigates back.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using MvvmHelpers.Commands;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System.Reactive.Concurrency;
using System.Globalization;
using Eldavo.RalveNix.Core.Models;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ConfiguracaoPrecoPageTodoAplicativoViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;
        /// <summary>
        /// Last configuration read from the repository. When it is null, the inputs on
        /// GrupoSelecionado keep whatever they held before.
        /// </summary>
        private ConfiguraçãoPreço _configuraçãoPreçoBanco;
        public ConfiguraçãoPreço ConfiguraçãoPreçoBanco
        {
            get => _configuraçãoPreçoBanco;
            private set
            {
                if (Equals(_configuraçãoPreçoBanco, value))
                    return;

                _configuraçãoPreçoBanco = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConfiguraçãoPreçoBanco)));
            }
        }

        public ICommand ToggleVisibilidadeConfiguraçãoPreçoCommand { get; }
        public ICommand LimparPreçosCommand { get; }
        public ICommand ToggleSinalPercentualReajusteCommand { get; }
        public ICommand ToggleSinalValorReajusteCommand { get; }
        public ICommand SalvarConfiguraçãoPreçoCommand { get; }
        public ICommand AlteraSinalConfiguracaoPrecoPercentualPositivo { get; }
        public ICommand AlteraSinalConfiguracaoPrecoPercentualNegativo { get; }
        public ICommand AlteraSinalConfiguracaoPrecoMonetarioPositivo { get; }
        public ICommand AlteraSinalConfiguracaoPrecoMonetarioNegativo { get; }
        private ConfiguracaoPrecoGrupoViewModel _grupoSelecionado;
        public ConfiguracaoPrecoGrupoViewModel GrupoSelecionado
        {
            get => _grupoSelecionado;
            set
            {
                if (Equals(_grupoSelecionado, value))
                    return;

                _grupoSelecionado = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GrupoSelecionado)));
            }
        }

        /// <summary>
        /// Evaluated on every read. The view learns about changes only through the notification
        /// wired in the constructor. For example, 100 is valid and 100.01 is invalid.
        /// </summary>
        public bool ValorDescontoPorcentagemÉInvalido => GrupoSelecionado.Percentual > 100;

        /// <summary>
        /// Starts true on this page.
        /// </summary>
        private bool _possuiCustomizaçãoDePreçoAtiva = true;
        public bool PossuiCustomizaçãoDePreçoAtiva
        {
            get => _possuiCustomizaçãoDePreçoAtiva;
            set
            {
                if (_possuiCustomizaçãoDePreçoAtiva == value)
                    return;

                _possuiCustomizaçãoDePreçoAtiva = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(PossuiCustomizaçãoDePreçoAtiva)));
            }
        }

        private bool _exibirConfiguraçãoPreço;
        public bool ExibirConfiguraçãoPreço
        {
            get => _exibirConfiguraçãoPreço;
            set
            {
                if (_exibirConfiguraçãoPreço == value)
                    return;

                _exibirConfiguraçãoPreço = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExibirConfiguraçãoPreço)));
            }
        }
        private readonly System.Globalization.CultureInfo _ptBrBulture = new System.Globalization.CultureInfo("pt-BR");

        public ConfiguracaoPrecoPageTodoAplicativoViewModel(IConfiguraçõesRepositório configuraçõesRepositório, IPageDialogService pageDialogService,
            IAnalyticsService analyticsService, INavigationService navigationService,
            IMapper mapper)
        {
            _configuraçõesRepositório = configuraçõesRepositório;
            _pageDialogService = pageDialogService;
            _analyticsService = analyticsService;
            _navigationService = navigationService;
            _mapper = mapper;
            SalvarConfiguraçãoPreçoCommand = new Command(async () => await SalvarConfiguraçãoPreço());
            // The null family and group codes identify the whole-application target, matching the
            // two nulls passed to the repository on save.
            GrupoSelecionado = new ConfiguracaoPrecoGrupoViewModel()
            {
                CodigoFamilia = null,
                CodigoGrupo = null,
                NomeGrupo = "Todo Aplicativo",
            };
            // Any property change on the group is forwarded as a change of
            // ValorDescontoPorcentagemÉInvalido. The handler is attached only to the instance
            // created here; an instance assigned later through the setter is not observed.
            GrupoSelecionado.PropertyChanged += (s, e) => RaisePropertyChanged(nameof(ValorDescontoPorcentagemÉInvalido));

            // The command parameter is ignored. Each command fixes its own sign, so the positive
            // and negative buttons need no argument.
            AlteraSinalConfiguracaoPrecoPercentualPositivo = new Command(async grupo => await AlteraSinalLinhaSelecionadaPercentual(true));
            AlteraSinalConfiguracaoPrecoPercentualNegativo = new Command(async grupo => await AlteraSinalLinhaSelecionadaPercentual(false));

            AlteraSinalConfiguracaoPrecoMonetarioPositivo = new Command(async grupo => await AlteraSinalLinhaSelecionadaMonetario(true));
            AlteraSinalConfiguracaoPrecoMonetarioNegativo = new Command(async grupo => await AlteraSinalLinhaSelecionadaMonetario(false));
        }

        private async Task AlteraSinalLinhaSelecionadaPercentual(bool sinalPositvo)
        {
            // Only the operator changes and the magnitude stays as typed. With Percentual 10,
            // choosing Negativo makes the save send -10.
            GrupoSelecionado.OperadorSelecionadoPercentual = sinalPositvo ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
        }

        private async Task AlteraSinalLinhaSelecionadaMonetario(bool sinalPositvo)
        {
            GrupoSelecionado.OperadorSelecionadoValorMonetario = sinalPositvo ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await CarregarPreçoDoBanco();
        }

        private async Task SalvarConfiguraçãoPreço()
        {
            // Choosing Cancelar returns false. Nothing is saved, reloaded or navigated.
            var confirmar = await _pageDialogService.DisplayAlertAsync("Alterar preços?", @"Ao fazer essa mudança todos os preços do aplicativo vão ser alterados", "Alterar", "Cancelar");

            if (confirmar)
            {
                // Math.Abs makes the operator the only source of sign, even if a negative number
                // was typed. Valor -5 with Positivo gives 5; with Negativo it gives -5.
                decimal valorReajusteComSinal = GrupoSelecionado.OperadorSelecionadoValorMonetario == OperadorDeAlteracaoPreco.Positivo ? Math.Abs(GrupoSelecionado.Valor) : Math.Abs(GrupoSelecionado.Valor) * -1;
                decimal percentualReajusteComSinal = GrupoSelecionado.OperadorSelecionadoPercentual == OperadorDeAlteracaoPreco.Positivo ? Math.Abs(GrupoSelecionado.Percentual) : Math.Abs(GrupoSelecionado.Percentual) * -1;

                // The previous values are the unsigned magnitudes captured at the last load, not
                // signed values. The two nulls target the whole application.
                await _configuraçõesRepositório.SalvarConfiguraçãoDePreços(valorReajusteComSinal, percentualReajusteComSinal, GrupoSelecionado.ValorAnteriorReajusteAbsoluto, GrupoSelecionado.PercentualAnteriorReajusteAbsoluto, null, null);

                EnviarTelemetriaDaConfiguraçãoDePreço(percentualReajusteComSinal, valorReajusteComSinal);

                // Reloading before leaving resets the previous-value baseline to what the
                // repository now holds.
                await CarregarPreçoDoBanco();
                await _navigationService.GoBackAsync();
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters) { }

        /// <summary>
        /// Runs on each arrival, including returns from other pages, so stored values overwrite
        /// unsaved edits. Being async void, its exceptions cannot be awaited or caught by the
        /// caller.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CarregarPreçoDoBanco();
        }

        private async Task CarregarPreçoDoBanco()
        {
            ConfiguraçãoPreçoBanco = await _configuraçõesRepositório.ObtemConfiguracaoDePrecoParaTodosProdutos();

            // With no stored configuration, the inputs are left as they were.
            if (ConfiguraçãoPreçoBanco != null)
            {
                GrupoSelecionado.Valor = Math.Abs(ConfiguraçãoPreçoBanco.ValorReajuste);
                // A stored value of zero maps to Negativo. This is harmless because 0 * -1 is
                // still 0 on save. For example, 12.5 gives Valor 12.5 with Positivo, and -3 gives
                // Valor 3 with Negativo.
                GrupoSelecionado.OperadorSelecionadoValorMonetario = ConfiguraçãoPreçoBanco.ValorReajuste > 0 ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
                GrupoSelecionado.OperadorSelecionadoPercentual = ConfiguraçãoPreçoBanco.PercentualReajuste > 0 ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
                GrupoSelecionado.Percentual = Math.Abs(ConfiguraçãoPreçoBanco.PercentualReajuste);
                // Must follow the assignments above, since it copies the magnitudes just set as
                // the baseline that save passes back.
                GrupoSelecionado.ValorAnteriorReajusteAbsoluto = GrupoSelecionado.Valor;
                GrupoSelecionado.PercentualAnteriorReajusteAbsoluto = GrupoSelecionado.Percentual;
            }
        }

        private void EnviarTelemetriaDaConfiguraçãoDePreço(decimal percentualReajusteComSinal, decimal valorReajusteComSinal)
        {
        }

    }
}
