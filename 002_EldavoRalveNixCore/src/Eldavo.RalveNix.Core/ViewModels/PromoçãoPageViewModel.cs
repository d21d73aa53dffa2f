/*
 * Backs a page where the user gives one product colour a percentage discount, a fixed amount in
 * reais, or both, previews the final price and saves it as a promotion. Opening the page loads the
 * product, its price after price configuration, any stored promotion and then any unsaved draft
 * kept in preferences under "PromoçãoEmAndamento". Property setters raise notifications for the
 * computed final price, the validation flags and the save button so they stay in step. Saving asks
 * for confirmation, writes through the repository, clears the draft, triggers the Quartz sync job
 * and goes back; leaving unsaved with changed values stores a draft.
 */
using MvvmHelpers;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Quartz;
using Quartz.Impl.Matchers;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Essentials.Interfaces;
using Eldavo.RalveNix.Core.Resources;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class PromoçãoPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        readonly INavigationService _navigationService;
        readonly IEventAggregator _eventAggregator;
        readonly IPageDialogService _pageDialogService;
        readonly IProdutoPromoçãoRepositório _promoçãoRepositório;
        readonly IDeviceService _deviceService;
        readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        readonly IPreferences _preferences;
        readonly IScheduler _scheduler;
        /// <summary>
        /// Holds the repository result from SalvarPromoção; while it is false, OnNavigatedFrom may
        /// still write a draft.
        /// </summary>
        bool _promoçãoSalva;
        /// <summary>
        /// Baseline for DadosSalvosForamAlteados. It starts as a new ProdutoPromoção and is
        /// replaced whenever SetarValoresDaPromoção applies a stored promotion or a restored draft.
        /// </summary>
        ProdutoPromoção _promoçãoSalvaNoBanco;

        ProdutoViewModel _produto;
        public ProdutoViewModel Produto 
        { 
            get => _produto;
            set
            {
                if (Equals(_produto, value))
                    return;

                _produto = value;

                // ValorFinalPromoção and the flags have no backing fields and are recomputed on
                // read, so each input setter must announce them for bindings to refresh.
                OnPropertyChanged(nameof(ValorFinalPromoção));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                OnPropertyChanged(nameof(Produto));
            }
        }
        decimal _valorDescontoEmReais;
        public decimal ValorDescontoEmReais
        { 
            get => _valorDescontoEmReais;
            set
            {
                if (Equals(_valorDescontoEmReais, value))
                    return;
                
                _valorDescontoEmReais = value;

                OnPropertyChanged(nameof(ValorFinalPromoção));
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                OnPropertyChanged(nameof(ValorDescontoEmReais));
            }
        }
        decimal _valorDescontoEmPorcentagem;
        public decimal ValorDescontoEmPorcentagem 
        { 
            get => _valorDescontoEmPorcentagem;
            set
            {
                if (Equals(_valorDescontoEmPorcentagem, value))
                    return;

                _valorDescontoEmPorcentagem = value;

                OnPropertyChanged(nameof(ValorFinalPromoção));
                OnPropertyChanged(nameof(ValorDescontoPorcentagemÉInvalido));
                OnPropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                // The reais check also depends on the percentage, because the reais ceiling is the
                // price left after the percentage discount.
                OnPropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                OnPropertyChanged(nameof(ValorDescontoEmPorcentagem));
            }
        }
        decimal _precoComConfiguraçãoDePreçoAplicada;
        public decimal PreçoComConfiguraçãoDePreçoAplicada
        { 
            get => _precoComConfiguraçãoDePreçoAplicada;
            set
            {
                if (Equals(_precoComConfiguraçãoDePreçoAplicada, value))
                    return;
                
                _precoComConfiguraçãoDePreçoAplicada = value;

                OnPropertyChanged(nameof(PreçoComConfiguraçãoDePreçoAplicada));
            }
        }
        /// <summary>
        /// Filled as a side effect of the ValorFinalPromoção getter, so it always holds the last
        /// value that was read, which AnimarValorTotal uses as the starting value.
        /// </summary>
        decimal _últimoValorDaPromoção;
        public decimal ValorFinalPromoção 
        { 
            get
            {
                // Example: PreçoOriginal 200, 10 percent and 30 reais give 200 - 20 = 180, then
                // 180 - 30 = 150.00 after rounding to two places.
                decimal valorPromocao = decimal.Round(AplicarDescontos(), 2);
                _últimoValorDaPromoção = valorPromocao;
                return _últimoValorDaPromoção;
            }
        }
        public bool ValorDescontoPorcentagemÉInvalido => ValorDescontoEmPorcentagem > 100;
        /// <summary>
        /// Example: at 200 with 10 percent the ceiling is 180, so 190 reais is invalid and 180 is
        /// allowed. A zero reais value is never flagged.
        /// </summary>
        public bool ValorDescontoReaisÉInvalido => ValorDescontoEmReais > 0 && ValorDescontoEmReais > AplicarDescontoPorPorcentagem();
        /// <summary>
        /// Enabled only when at least one discount is positive and neither flag is set.
        /// </summary>
        public bool BotãoSalvarEstáHabilitado => (ValorDescontoEmPorcentagem > 0 || ValorDescontoEmReais > 0) && 
                                                 (!ValorDescontoPorcentagemÉInvalido && !ValorDescontoReaisÉInvalido);
        public ICommand AnimarValorTotalCommand { get; }
        public ICommand SalvarPromoçãoCommand { get; }

        public PromoçãoPageViewModel(INavigationService navigationService,
                                     IEventAggregator eventAggregator,
                                     IPageDialogService pageDialogService,
                                     IProdutoPromoçãoRepositório promoçãoRepositório,
                                     IDeviceService deviceService,
                                     IConfiguraçõesRepositório configuraçõesRepositório,
                                     IPreferences preferences,
                                     IScheduler scheduler)
        {
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _promoçãoRepositório = promoçãoRepositório;
            _deviceService = deviceService;
            _configuraçõesRepositório = configuraçõesRepositório;
            _preferences = preferences;
            _scheduler = scheduler;
            _promoçãoSalvaNoBanco = new ProdutoPromoção();
            // The async calls run without being awaited by the command, so an exception inside
            // them does not reach the caller of Execute.
            AnimarValorTotalCommand = new Command(async () => await AnimarValorTotal());
            SalvarPromoçãoCommand = new Command(async () => await SalvarPromoção());
        }

        async Task SalvarPromoção()
        {
            var result = await _pageDialogService.DisplayAlertAsync(AppResources.SalvarAPromoção,
                                                                    AppResources.AvisoSalvarPromoção,
                                                                    AppResources.Salvar,
                                                                    AppResources.Não);
            if (result)
            {
                var promoção = ObterPromoção();
                // The draft is removed whatever the repository returns, so a failed save still
                // drops the draft, and OnNavigatedFrom may then write a new one because
                // _promoçãoSalva stays false.
                _promoçãoSalva = await _promoçãoRepositório.InserirOuAtualizarPromoção(promoção);
                _preferences.Remove("PromoçãoEmAndamento");

                await SincronizaçãoPromoção();
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// The new promotion is always marked active and copies the current inputs; this object is
        /// also what gets serialized as the draft. It reads Produto without a null check.
        /// </summary>
        ProdutoPromoção ObterPromoção()
        {
            return new ProdutoPromoção()
            {
                CódigoProduto = Produto.CódigoProduto,
                CódigoCor = Produto.CódigoCor,
                Ativo = true,
                DescontoEmPercentual = ValorDescontoEmPorcentagem,
                DescontoEmReais = ValorDescontoEmReais
            };
        }

        async Task AnimarValorTotal()
        {
            // Object initializers run in order, so ValorAnterior reads the cached value before the
            // ValorAtual getter recomputes and replaces it.
            _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>()
                            .Publish(new AlteraçãoDeValorAnimadoPayload() {
                                ValorAnterior = _últimoValorDaPromoção,
                                ValorAtual = ValorFinalPromoção 
                            });
        }

        decimal AplicarDescontoPorPorcentagem()
        {
            if (Produto is null)
                return 0;

            // The percentage is taken as a fraction of PreçoOriginal, not of
            // PreçoComConfiguraçãoDePreçoAplicada. For example, 25 percent of 80 is 20, which
            // leaves 60.
            var descontoEmPorcentagem = Produto.PreçoOriginal * (ValorDescontoEmPorcentagem / 100);
            return Produto.PreçoOriginal - descontoEmPorcentagem;
        }

        decimal AplicarDescontos()
        {
            var valorComDescontoEmPorcentagem = AplicarDescontoPorPorcentagem();
            // The reais amount comes off after the percentage. The result can drop below zero, and
            // ValorDescontoReaisÉInvalido reports that case.
            var valorComDecontoEmReaisAplicado = valorComDescontoEmPorcentagem - ValorDescontoEmReais;

            return valorComDecontoEmReaisAplicado;
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // The menu gesture is turned off while this page is shown and turned back on when it
            // is left.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);

            if (!_promoçãoSalva && DadosSalvosForamAlteados())
            {
                // A draft is written only when something changed and at least one discount is
                // positive, so clearing both fields leaves any earlier draft in place.
                if (ValorDescontoEmReais > 0 || ValorDescontoEmPorcentagem > 0)
                {
                    var json = JsonConvert.SerializeObject(ObterPromoção());
                    _preferences.Set("PromoçãoEmAndamento", json);
                }
            }
        }

        bool DadosSalvosForamAlteados()
        {
            return _promoçãoSalvaNoBanco.DescontoEmReais != ValorDescontoEmReais ||
                   _promoçãoSalvaNoBanco.DescontoEmPercentual != ValorDescontoEmPorcentagem;
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            if (parameters is null)
                return;

            if (parameters.GetValueOrDefault<bool>("ProdutoSelecionado"))
                return;

            // Setting Produto also notifies the price and the flags for the new product.
            Produto = parameters.GetValueOrDefault<ProdutoViewModel>("ProdutoSelecionado");

            if (Produto is null)
                return;

            ObterPromoçãoSalvaNoBanco(Produto);
        }

        void ObterPromoçãoSalvaNoBanco(ProdutoViewModel produto)
        {
            // The configured price is loaded through a main-thread callback and is not awaited, so
            // it runs apart from the promotion lookups below.
            ObterValorDoProdutoComConfiguraçãoDePreçoAplicada(produto);

            if (produto != null)
            {
                // The work runs in the background without being awaited. The stored promotion is
                // queued to the main thread before the draft, so a matching draft is applied
                // second and overrides it.
                _ = Task.Run(async () =>
                {
                    await ConsultarPromoção(produto);
                    RecuperarPromoçãoEmAndamento(produto.CódigoProduto, produto.CódigoCor);
                });
            }
        }

        void ObterValorDoProdutoComConfiguraçãoDePreçoAplicada(ProdutoViewModel produto) 
        {
            _deviceService.BeginInvokeOnMainThread(async () => {

                // The configuration is looked up with IdProduto cast to int.
                ConfiguraçãoPreço configuraçãoPreço = await _configuraçõesRepositório.ObterConfiguraçãoDePreçosPorProduto((int)produto.IdProduto);
                decimal? valorComConfiguraçaoDePreco = configuraçãoPreço?.AjustarPreço(produto.PreçoOriginal);
                // Without a configuration, or when AjustarPreço yields null, the original price is
                // shown.
                PreçoComConfiguraçãoDePreçoAplicada = valorComConfiguraçaoDePreco == null ? produto.PreçoOriginal : valorComConfiguraçaoDePreco.Value;
            });
        }

        async Task ConsultarPromoção(ProdutoViewModel produto)
        {
            var promoção = await _promoçãoRepositório.ObterPromoção(produto.CódigoProduto, produto.CódigoCor);

            if (promoção != null)
            {
                // The values are applied on the main thread because the setters raise
                // notifications that bound views observe.
                _deviceService.BeginInvokeOnMainThread(() => {
                    SetarValoresDaPromoção(promoção);
                });
            }
        }

        void RecuperarPromoçãoEmAndamento(int códigoDoProduto, int? códigoCor)
        {
            var promoçãoJson = _preferences.Get("PromoçãoEmAndamento", null);

            if (!string.IsNullOrEmpty(promoçãoJson)) {
                var promoção = JsonConvert.DeserializeObject<ProdutoPromoção>(promoçãoJson);

                // CódigoCor is nullable, so a draft without a colour matches only a product that
                // also has no colour.
                var mesmaCorDoProduto = promoção.CódigoCor == códigoCor;
                var mesmoCodigoDoProduto = promoção.CódigoProduto == códigoDoProduto;

                if (mesmoCodigoDoProduto && mesmaCorDoProduto) {
                    _deviceService.BeginInvokeOnMainThread(() => {
                        SetarValoresDaPromoção(promoção);
                    });
                }
            }
        }

        void SetarValoresDaPromoção(ProdutoPromoção promoção)
        {
            ValorDescontoEmReais = promoção.DescontoEmReais;
            ValorDescontoEmPorcentagem = promoção.DescontoEmPercentual;
            // The applied values become the new baseline, so leaving right away does not count as
            // a change.
            _promoçãoSalvaNoBanco = promoção;
            AnimarValorTotalCommand.Execute(null);
        }

        async Task SincronizaçãoPromoção()
        {
            // The sync job is found by group and then by name among that group's keys, and
            // TriggerJob runs it at once instead of waiting for its schedule.
            var groupMatcher = GroupMatcher<JobKey>.GroupEquals("SincronizadoresGrupo.ProdutoPromoção");
            var jobKeys = await _scheduler.GetJobKeys(groupMatcher);
            var job = jobKeys.FirstOrDefault(x => x.Name == "SincronizaçãoProdutoPromoçãoJob");

            await _scheduler.TriggerJob(job);
        }
    }
}
