using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using DryIoc;
using MvvmHelpers.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Prism.Logging;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ConfiguracaoPrecoPageViewModel : BindableBase, IInitializeAsync, INavigatedAware
    {
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IPageDialogService _pageDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IFamíliasRepositório _famíliasRepositório;
        private readonly IScheduler _scheduler;
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Set at the end of each grouping pass, true when any entry, including the
        /// whole-application one, has PrecoAlterado.
        /// </summary>
        private bool _possuiCustomizaçãoDePreçoAtiva;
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

        public ICommand LimparPreçosCommand { get; }
        public ICommand CarregaTodasFamilias { get; }
        private IEnumerable<FamiliaAlteracaoPrecoViewModel> _familias;
        public IEnumerable<FamiliaAlteracaoPrecoViewModel> Familias
        {
            get => _familias;
            set
            {
                if (Equals(_familias, value))
                    return;

                _familias = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Familias)));
            }
        }

        /// <summary>
        /// The same collection instance is cleared and refilled on each load. Bound views receive
        /// Clear and Add notifications rather than a new collection.
        /// </summary>
        private ObservableCollection<AgrupamentoDeFamiliaViewModel> _gruposDeFamilias = new ObservableCollection<AgrupamentoDeFamiliaViewModel>();
        public ObservableCollection<AgrupamentoDeFamiliaViewModel> GruposDeFamilias
        {
            get => _gruposDeFamilias;
            set
            {
                if (Equals(_gruposDeFamilias, value))
                    return;

                _gruposDeFamilias = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(GruposDeFamilias)));
            }
        }
        public ICommand NavegaTelaGrupos { get; }
        public ConfiguracaoPrecoPageViewModel(IConfiguraçõesRepositório configuraçõesRepositório, IPageDialogService pageDialogService,
            IAnalyticsService analyticsService, IScheduler scheduler, IFamíliasRepositório famíliasRepositório, INavigationService navigationService, IMapper mapper)
        {
            _configuraçõesRepositório = configuraçõesRepositório;
            _pageDialogService = pageDialogService;
            _analyticsService = analyticsService;
            _scheduler = scheduler;
            _famíliasRepositório = famíliasRepositório;

            _navigationService = navigationService;
            _mapper = mapper;

            LimparPreçosCommand = new Xamarin.Forms.Command(async () => await ConfirmarLimpezaConfiguraçãoPreços());
            CarregaTodasFamilias = new Xamarin.Forms.Command(async () => await CarregaTodasAsFamilias());
            NavegaTelaGrupos = new Xamarin.Forms.Command<AgrupamentoDeFamiliaViewModel>(async (AgrupamentoDeFamiliaViewModel familiaSelecionada) => await NavegaParaTelaDeGrupos(familiaSelecionada));
        }


        private async Task CarregaTodasAsFamilias()
        {
            var listaDeFamiliasDoBanco = await _famíliasRepositório.ObterFamíliasComPreco();
            var formasDeEntregaViewModel = _mapper.Map<List<FamiliaAlteracaoPrecoViewModel>>(listaDeFamiliasDoBanco);
            await AgrupaFamiliasParaMelhorExibicao(formasDeEntregaViewModel);
        }

        private async Task AgrupaFamiliasParaMelhorExibicao(List<FamiliaAlteracaoPrecoViewModel> listaDeFamiliasDoBanco)
        {
            // A single combined entry is built across the whole loop. Its title accumulates the
            // descriptions of the families that match the Id test.
            var agrupamentoFamilia = new AgrupamentoDeFamiliaViewModel();
            agrupamentoFamilia.Titulo = "";
            agrupamentoFamilia.Familias = new List<FamiliaAlteracaoPrecoViewModel>();
            // Configuration rows are read unfiltered. They feed the combined entry's flag and the
            // whole-application flag; the other entries use their mapped TemConfigracaoDePreco.
            var listaDeConfiguracaoDoBanco = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosSemFiltro();
            // Clearing happens only after the awaited reads, so the old entries stay visible while
            // data is loading.
            GruposDeFamilias.Clear();
            var listaFamiliaTituloGeral = new List<FamiliaAlteracaoPrecoViewModel>();

            foreach (var valor in listaDeFamiliasDoBanco)
            {
                if ((valor.Id == 12) || (valor.Id == 8) || (valor.Id == 11))
                {
                    // True if any configuration row names any of the three families. It is
                    // recomputed identically on each match, so the member that triggers it does
                    // not matter. Unlike the whole-application check below, Ativo is not tested
                    // here.
                    agrupamentoFamilia.PrecoAlterado = listaDeConfiguracaoDoBanco.Select(a => a.CodigoFamilia).Any(familia => familia == 12 || familia == 8 || familia == 11);

                    // Descriptions "A" then "B" give "A / B / ", which is trimmed after the loop
                    // to "A / B".
                    agrupamentoFamilia.Titulo += valor.Descrição + " / ";

                    agrupamentoFamilia.Familias.Add(valor);
                }
                else
                {
                    var agrupamento = new AgrupamentoDeFamiliaViewModel();
                    agrupamento.PrecoAlterado = valor.TemConfigracaoDePreco;
                    agrupamento.Titulo = valor.Descrição;

                    agrupamento.Familias = new List<FamiliaAlteracaoPrecoViewModel>();

                    agrupamento.Familias.Add(valor);

                    GruposDeFamilias.Add(agrupamento);
                }
            }

            // TrimEnd strips every trailing space and slash, so a description ending in '/' loses
            // that character too. With no members, the title stays "".
            agrupamentoFamilia.Titulo = agrupamentoFamilia.Titulo.TrimEnd(' ', '/');

            // The combined entry is added only if at least one family matched. It lands after all
            // individual entries, which keep the repository's order.
            if (agrupamentoFamilia.Familias.Count > 0)
            {
                GruposDeFamilias.Add(agrupamentoFamilia);
            }

            // Only a row with both codes null and Ativo true counts as an active whole-application
            // adjustment.
            var possuiPrecoTodoAplicativo = listaDeConfiguracaoDoBanco.Any(x => x.CodigoFamilia == null && x.CodigoGrupo == null && x.Ativo == true);

            // Inserted at index 0 with an empty Familias list. Its title is the string
            // NavegaParaTelaDeGrupos matches to choose the whole-application editor.
            GruposDeFamilias.Insert(0, new AgrupamentoDeFamiliaViewModel() { PrecoAlterado = possuiPrecoTodoAplicativo, Titulo = "Para todo o Aplicativo", Familias = listaFamiliaTituloGeral });
            PossuiCustomizaçãoDePreçoAtiva = GruposDeFamilias.Any(a => a.PrecoAlterado);
        }

        private async Task NavegaParaTelaDeGrupos(AgrupamentoDeFamiliaViewModel FamíliaSelecionada)
        {
            try
            {
                // The comparison ignores case. Every other title, the combined one included, goes
                // to the group list with the whole entry passed as "FamiliaSelecionada".
                if (FamíliaSelecionada.Titulo.Equals("Para todo o Aplicativo", StringComparison.OrdinalIgnoreCase))
                {
                    await _navigationService.NavigateAsync("ConfiguracaoPrecoPageTodoAplicativo");
                }
                else
                {
                    await _navigationService.NavigateAsync("ListarGruposAlteracaoDePreco", new NavigationParameters
                    {
                        { "FamiliaSelecionada", FamíliaSelecionada }
                    });
                }
            }
            catch (Exception ex)
            {
                // Navigation failures are shown through Application.Current.MainPage instead of
                // _pageDialogService, using the exception's message.
                await Application.Current.MainPage.DisplayAlert("Erro", ex.Message, "OK");
            }
        }

        private async Task ConfirmarLimpezaConfiguraçãoPreços()
        {
            var confirmar = await _pageDialogService.DisplayAlertAsync("Alterar preços?", @"Volte ao preço sugerido pela Eldavo.", "Alterar", "Cancelar");

            if (confirmar)
            {
                // Flags are cleared on a copy of the list before the repository call, so entries
                // show as unaltered at once. The reload below rebuilds them anyway.
                GruposDeFamilias?.ToList().ForEach(x => x.PrecoAlterado = false);

                await _configuraçõesRepositório.LimparConfiguraçãoDePreços();
                // Synchronizers are triggered after the stored configuration is cleared and before
                // the list is reloaded.
                await _scheduler.TriggerSincronizadoresConfiguraçãoPreço();
                await CarregaTodasAsFamilias();
            }
        }

        public void OnNavigatedFrom(INavigationParameters parameters) { }

        /// <summary>
        /// Reloads on every arrival, so returning from an editor shows updated flags. Being async
        /// void, its exceptions cannot be caught by the caller.
        /// </summary>
        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            await CarregaTodasAsFamilias();
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            await CarregaTodasAsFamilias();
        }
    }
}
