/*
 * Edits per-group price adjustments for a grouping of product families and saves them through the
 * configuration repository. InitializeAsync takes the grouping from the "FamiliaSelecionada"
 * navigation parameter and builds one row per group of the first family, skipping accessory
 * groups. It then fills those rows from the stored active configuration. The sign commands only
 * flip a row's operators: values stay absolute and the sign is applied at save time. Saving asks
 * for confirmation, writes or inactivates each row for every family in the grouping, reloads from
 * storage and navigates back, passing the grouping when a price was saved.
 */
using AutoMapper;
using MvvmHelpers.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.Repositorios;
using Eldavo.RalveNix.Core.Repositórios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ListarGruposAlteracaoDePrecoViewModel : BindableBase, INavigatedAware, IInitializeAsync
    {
        private readonly IGruposRepositório _gruposRepositorio;
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly INavigationService _navigationService;
        private readonly IMapper _mapper;

        /// <summary>
        /// Holds the last configuration list that CarregarPreçoDoBanco read for the first family,
        /// and is replaced on every reload.
        /// </summary>
        private IEnumerable<ConfiguraçãoPreço> _configuraçãoPreçoBanco;
        private readonly IPageDialogService _pageDialogService;

        private string _nomeFamiliaSelecionada;

        private AgrupamentoDeFamiliaViewModel _gruposDeFamiliasSelecionado;
        /// <summary>
        /// Created up front so InitializeAsync can clear and refill this same instance, which
        /// reports each add through its own notifications.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ConfiguracaoPrecoGrupoViewModel> _grupos = new System.Collections.ObjectModel.ObservableCollection<ConfiguracaoPrecoGrupoViewModel>();
        private decimal alturaListView;

        public IEnumerable<ConfiguraçãoPreço> ConfiguraçãoPreçoBanco
        {
            get { return _configuraçãoPreçoBanco; }
            private set
            {
                if (object.Equals(_configuraçãoPreçoBanco, value)) return;
                _configuraçãoPreçoBanco = value;
                OnPropertyChanged(nameof(ConfiguraçãoPreçoBanco));
            }
        }

        public string NomeFamiliaSelecionada
        {
            get => _nomeFamiliaSelecionada;
            set
            {
                if (string.Equals(_nomeFamiliaSelecionada, value, StringComparison.Ordinal)) return;
                _nomeFamiliaSelecionada = value;
                OnPropertyChanged(nameof(NomeFamiliaSelecionada));
            }
        }

        public System.Windows.Input.ICommand SalvaConfiguracaoPreco { get; }

        public System.Windows.Input.ICommand AlteraSinalConfiguracaoPrecoPercentualPositivo { get; }

        public System.Windows.Input.ICommand AlteraSinalConfiguracaoPrecoPercentualNegativo { get; }

        public System.Windows.Input.ICommand AlteraSinalConfiguracaoPrecoMonetarioPositivo { get; }

        public System.Windows.Input.ICommand AlteraSinalConfiguracaoPrecoMonetarioNegativo { get; }

        public AgrupamentoDeFamiliaViewModel GruposDeFamiliasSelecionado
        {
            get => _gruposDeFamiliasSelecionado;
            set
            {
                if (object.Equals(_gruposDeFamiliasSelecionado, value)) return;
                _gruposDeFamiliasSelecionado = value;
                OnPropertyChanged(nameof(GruposDeFamiliasSelecionado));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<ConfiguracaoPrecoGrupoViewModel> Grupos
        {
            get { return _grupos; }
            set
            {
                if (object.Equals(_grupos, value)) return;
                _grupos = value;
                OnPropertyChanged(nameof(Grupos));
            }
        }

        public decimal AlturaListView
        {
            get { return alturaListView; }
            set
            {
                if (decimal.Equals(alturaListView, value)) return;
                alturaListView = value;
                OnPropertyChanged(nameof(AlturaListView));
            }
        }

        public ListarGruposAlteracaoDePrecoViewModel(IGruposRepositório gruposRepositorio, IConfiguraçõesRepositório configuracoesPreco, IPageDialogService pageDialogService, IMapper mapper, INavigationService navigationService)
        {
            _gruposRepositorio = gruposRepositorio;
            _configuraçõesRepositório = configuracoesPreco;
            _pageDialogService = pageDialogService;
            _mapper = mapper;
            _navigationService = navigationService;

            // Each command wraps an async method, and the four sign commands receive the row as
            // their command parameter.
            SalvaConfiguracaoPreco = new Command(async () => await SalvarConfiguraçãoPreço());

            AlteraSinalConfiguracaoPrecoPercentualPositivo = new Command<ConfiguracaoPrecoGrupoViewModel>(async (grupo) => await AlteraSinalLinhaSelecionadaPercentual(grupo, true));
            AlteraSinalConfiguracaoPrecoPercentualNegativo = new Command<ConfiguracaoPrecoGrupoViewModel>(async (grupo) => await AlteraSinalLinhaSelecionadaPercentual(grupo, false));
            AlteraSinalConfiguracaoPrecoMonetarioPositivo = new Command<ConfiguracaoPrecoGrupoViewModel>(async (grupo) => await AlteraSinalLinhaSelecionadaMonetario(grupo, true));
            AlteraSinalConfiguracaoPrecoMonetarioNegativo = new Command<ConfiguracaoPrecoGrupoViewModel>(async (grupo) => await AlteraSinalLinhaSelecionadaMonetario(grupo, false));
        }

        public async Task InitializeAsync(INavigationParameters parameters)
        {
            // When the parameter is missing or of another type, nothing loads and the page stays
            // empty.
            if (parameters["FamiliaSelecionada"] is AgrupamentoDeFamiliaViewModel agrupamento)
            {
                NomeFamiliaSelecionada = agrupamento.Titulo;

                // Edits and the PrecoAlterado flag go to this mapped object, and it is this
                // object, not the parameter instance, that is passed back on navigation.
                GruposDeFamiliasSelecionado = _mapper.Map<AgrupamentoDeFamiliaViewModel>(agrupamento);

                // Rows come from the first family only, so the grouping must hold at least one
                // family. Other families are reached at save time by group name.
                var grupoPorFamilias = await _gruposRepositorio.ObterGrupoPorFamilia(GruposDeFamiliasSelecionado.Familias[0].Id);

                Grupos.Clear();
                foreach (var grupo in grupoPorFamilias)
                {
                    // Groups named acessorio or acessório, in any letter case, get no row and are
                    // therefore never saved from this page.
                    if (grupo.Descricao.Equals("acessorio", StringComparison.OrdinalIgnoreCase) || grupo.Descricao.Equals("acessório", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    this.Grupos.Add(new ConfiguracaoPrecoGrupoViewModel
                    {
                        CodigoFamilia = GruposDeFamiliasSelecionado.Familias[0].Id,
                        NomeGrupo = grupo.Descricao,
                        CodigoGrupo = grupo.CodigoGrupo
                    });
                }

                // This must run after the rows exist, because it copies stored values into the
                // matching rows.
                await CarregarPreçoDoBanco();

                AjustaAlturaDinamicamenteListView(20, 5, Grupos.Count);
            }
        }

        public void AjustaAlturaDinamicamenteListView(int alturaItem, int espacamento, int quantidadeItens)
        {
            // Each row is 20 high with a gap of 5 between rows, so 4 groups give 80 + 15 = 95.
            // With no groups the formula gives -5.
            var alturaTotalDaListView = (alturaItem * quantidadeItens) + (espacamento * (quantidadeItens - 1));
            AlturaListView = alturaTotalDaListView;
        }

        private async Task AlteraSinalLinhaSelecionadaPercentual(ConfiguracaoPrecoGrupoViewModel grupoSelecionado, bool sinalPositvo)
        {
            // Only the operator changes here. Valor and Percentual stay absolute, and the sign is
            // applied in FazAtualizacaoDePrecoPorGrupos.
            grupoSelecionado.OperadorSelecionadoPercentual = sinalPositvo ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
        }

        private async Task AlteraSinalLinhaSelecionadaMonetario(ConfiguracaoPrecoGrupoViewModel grupoSelecionado, bool sinalPositvo)
        {
            grupoSelecionado.OperadorSelecionadoValorMonetario = sinalPositvo ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
        }

        private async Task SalvarConfiguraçãoPreço()
        {
            var alterarPrecoConfirmado = await _pageDialogService.DisplayAlertAsync("Alterar preços?", "Ao fazer essa mudança todos os preços do aplicativo vão ser alterados", "Alterar", "Cancelar");

            if (alterarPrecoConfirmado)
            {
                var queryParameters = new NavigationParameters();
                // More than one family means the rows built from the first family must be mapped
                // onto each other family's groups.
                var isFamiliaAgrupada = GruposDeFamiliasSelecionado.Familias.Count() > 1;

                if (isFamiliaAgrupada)
                {
                    await AtualizaGruposComMaisDeUmaFamilia();
                }
                else
                {
                    foreach (var item in GruposDeFamiliasSelecionado.Familias)
                    {
                        // With a single family, the rows on screen are saved as they are under
                        // that family's id.
                        await FazAtualizacaoDePrecoPorGrupos(grupo: Grupos.ToList(),
                                                             IdFamilia: item.Id);
                    }
                }

               // Reloads so that each row's current and previous absolute values match what was
               // just stored.
               await CarregarPreçoDoBanco();

                // PrecoAlterado is set only when some row was saved rather than inactivated. A
                // save that only clears rows therefore goes back without the parameter.
                if (GruposDeFamiliasSelecionado.PrecoAlterado)
                {
                    queryParameters.Add("GrupoDeFamiliasAlterado", GruposDeFamiliasSelecionado);
                    await _navigationService.GoBackAsync(queryParameters);
                }
                else
                {
                    await _navigationService.GoBackAsync();
                }
            }
        }

        private async Task AtualizaGruposComMaisDeUmaFamilia()
        {
            foreach (var familiaRecebidaDeParametro in GruposDeFamiliasSelecionado.Familias)
            {
                var grupoPorFamilias = await _gruposRepositorio.ObterGrupoPorFamilia(familiaRecebidaDeParametro.Id);

                var listaGruposParaSalvar = new List<ConfiguracaoPrecoGrupoViewModel>();

                foreach (var grupo in grupoPorFamilias)
                {
                    // Rows are matched by group name using ordinal string equality, and this
                    // family's groups with no same-named row, accessories included, are left
                    // untouched. For example, a row named X edited on the first family is also
                    // saved for another family's X group, using that family's own codes.
                    var item = this.Grupos.FirstOrDefault(a => a.NomeGrupo == grupo.Descricao);

                    if (item != null)
                    {
                        listaGruposParaSalvar.Add(new ConfiguracaoPrecoGrupoViewModel
                        {
                            CodigoFamilia = grupo.CodigoFamilia,
                            NomeGrupo = grupo.Descricao,
                            CodigoGrupo = grupo.CodigoGrupo,
                            Valor = item.Valor,
                            Percentual = item.Percentual,
                            ValorAnteriorReajusteAbsoluto = item.ValorAnteriorReajusteAbsoluto,
                            PercentualAnteriorReajusteAbsoluto = item.PercentualAnteriorReajusteAbsoluto,
                            OperadorSelecionadoPercentual = item.OperadorSelecionadoPercentual,
                            OperadorSelecionadoValorMonetario = item.OperadorSelecionadoValorMonetario
                        });
                    }
                }

                await FazAtualizacaoDePrecoPorGrupos(grupo: listaGruposParaSalvar.ToList(),
                                                     IdFamilia: familiaRecebidaDeParametro.Id);
            }
        }

        private async Task FazAtualizacaoDePrecoPorGrupos(List<ConfiguracaoPrecoGrupoViewModel> grupo, int IdFamilia)
        {
            foreach (var item in grupo)
            {
                // Both values at zero means no adjustment, so the stored configuration for this
                // group and family is inactivated instead of saved. CodigoGrupo is read through
                // .Value here, so every row needs a group code.
                if ((item.Valor == 0) && (item.Percentual == 0))
                {
                    await _configuraçõesRepositório.InativarConfiguraçãoPreçoPorGrupoEFamilia(item.CodigoGrupo.Value, IdFamilia);
                }
                else
                {
                    // The operators carry the sign: Valor 3 with Negativo and Percentual 10 with
                    // Positivo are saved as -3 and 10. The previous absolute values are passed
                    // along unchanged.
                    var valorMonetarioAtualizado = item.OperadorSelecionadoValorMonetario == OperadorDeAlteracaoPreco.Positivo
                                    ? Math.Abs(item.Valor)
                                    : Math.Abs(item.Valor) * -1;

                    var valorPercentualAtualizado = item.OperadorSelecionadoPercentual == OperadorDeAlteracaoPreco.Positivo
                                    ? Math.Abs(item.Percentual)
                                    : Math.Abs(item.Percentual) * -1;

                    await _configuraçõesRepositório.SalvarConfiguraçãoDePreços(valorMonetarioAtualizado, valorPercentualAtualizado,
                                                                              item.ValorAnteriorReajusteAbsoluto, item.PercentualAnteriorReajusteAbsoluto,
                                                                              item.CodigoFamilia, item.CodigoGrupo);
                    this.GruposDeFamiliasSelecionado.PrecoAlterado = true;
                }
            }
        }

        private async Task CarregarPreçoDoBanco()
        {
            // Reads by the first family only, so rows in a grouping of several families are
            // refreshed from that family's records alone.
            ConfiguraçãoPreçoBanco = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosPorFamília(GruposDeFamiliasSelecionado.Familias[0].Id);

            foreach (var configuracaoDePrecoPorGrupo in ConfiguraçãoPreçoBanco)
            {
                // Null or inactive entries are skipped, and their rows keep the values they
                // already had.
                if (configuracaoDePrecoPorGrupo != null && configuracaoDePrecoPorGrupo.Ativo)
                {
                    // The first row with the same CodigoGrupo receives the stored values.
                    var grupoSelecionado = Grupos.Where(a => a.CodigoGrupo == configuracaoDePrecoPorGrupo.CodigoGrupo && a.CodigoFamilia == a.CodigoFamilia)?.FirstOrDefault();

                    if (grupoSelecionado != null)
                    {
                        // Stored values are signed, while rows keep the magnitude and move the
                        // sign into the operator. For example, ValorReajuste -2.50 becomes Valor
                        // 2.50 with Negativo, and zero counts as Positivo.
                        grupoSelecionado.ValorReajusteAbsoluto = Math.Abs(configuracaoDePrecoPorGrupo.ValorReajuste);
                        grupoSelecionado.PercentualReajusteAbsoluto = Math.Abs(configuracaoDePrecoPorGrupo.PercentualReajuste);

                        // The previous-value fields capture what was loaded, and they are passed
                        // to the repository on the next save.
                        grupoSelecionado.ValorAnteriorReajusteAbsoluto = grupoSelecionado.ValorReajusteAbsoluto;
                        grupoSelecionado.PercentualAnteriorReajusteAbsoluto = grupoSelecionado.PercentualReajusteAbsoluto;
                        grupoSelecionado.Valor = Math.Abs(configuracaoDePrecoPorGrupo.ValorReajuste);
                        grupoSelecionado.Percentual = Math.Abs(configuracaoDePrecoPorGrupo.PercentualReajuste);
                        grupoSelecionado.OperadorSelecionadoPercentual = configuracaoDePrecoPorGrupo.PercentualReajuste >= 0 ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
                        grupoSelecionado.OperadorSelecionadoValorMonetario = configuracaoDePrecoPorGrupo.ValorReajuste >= 0 ? OperadorDeAlteracaoPreco.Positivo : OperadorDeAlteracaoPreco.Negativo;
                    }
                }
            }
        }

        /// <summary>
        /// Both navigation callbacks are empty, since all loading happens in InitializeAsync.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
        }
    }
}
