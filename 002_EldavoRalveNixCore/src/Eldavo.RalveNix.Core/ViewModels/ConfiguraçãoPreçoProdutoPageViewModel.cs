/*
 * Lets the user set a per-product, per-color price configuration: a percentage discount, then a
 * fixed discount in reais, both taken off the product's price with the general configuration
 * applied. On arrival the page loads the stored configuration for the product, then any unsaved
 * draft for the same product and color kept in preferences. On leaving without saving, it writes
 * the current values back as that draft. Each discount setter re-raises the derived final price,
 * the validity flags and the save-button state. Saving asks the user to confirm, persists the
 * configuration, clears the draft, updates the product, triggers synchronization and navigates
 * back with the product.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using FluentValidation;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Commands;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.Repositórios;
using Eldavo.RalveNix.Core.Resources;
using Xamarin.Essentials;
using Quartz;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.ViewModels
{
    public class ConfiguraçãoPreçoProdutoPageViewModel : BindableBase, INavigationAware, INavigatedAware
    {
        private readonly IConfiguraçãoPreçoProdutosRepositório _configuraçõesPreçoProdutosRepositório;
        private readonly INavigationService _navigationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _pageDialogService;
        private readonly IDeviceService _deviceService;
        private readonly IConfiguraçõesRepositório _configuraçõesRepositório;
        private readonly IPreferences _preferences;
        private readonly IScheduler _scheduler;
        private ProdutoViewModel _produto;

        /// <summary>
        /// Setting it re-raises the final value, the reais-validity flag and the save-button state,
        /// because AplicarDescontoPorPorcentagem returns 0 while no product is set and so every
        /// derived value changes once one arrives.
        /// </summary>
        public ProdutoViewModel Produto
        {
            get => _produto;
            set
            {
                if (Equals(_produto, value))
                {
                    return;
                }

                _produto = value;
                RaisePropertyChanged(nameof(ValorFinalConfiguraçãoDePreço));
                RaisePropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                RaisePropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                RaisePropertyChanged(nameof(Produto));
            }
        }

        private decimal _valorDescontoEmReais;

        /// <summary>
        /// Fixed discount taken off after the percentage one; changing it moves the final value and
        /// can flip the reais-validity flag and the save button.
        /// </summary>
        public decimal ValorDescontoEmReais
        {
            get => _valorDescontoEmReais;
            set
            {
                if (decimal.Equals(_valorDescontoEmReais, value))
                {
                    return;
                }

                _valorDescontoEmReais = value;
                RaisePropertyChanged(nameof(ValorFinalConfiguraçãoDePreço));
                RaisePropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                RaisePropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                RaisePropertyChanged(nameof(ValorDescontoEmReais));
            }
        }

        private decimal _valorDescontoEmPorcentagem;

        public decimal ValorDescontoEmPorcentagem
        {
            get => _valorDescontoEmPorcentagem;
            set
            {
                if (decimal.Equals(_valorDescontoEmPorcentagem, value))
                {
                    return;
                }

                _valorDescontoEmPorcentagem = value;
                RaisePropertyChanged(nameof(ValorFinalConfiguraçãoDePreço));
                RaisePropertyChanged(nameof(ValorDescontoPorcentagemÉInvalido));
                RaisePropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                // Also re-raised here because the limit for the reais discount is the
                // percentage-discounted price, which moves with this value.
                RaisePropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                RaisePropertyChanged(nameof(ValorDescontoEmPorcentagem));
            }
        }
        
        private decimal _precoComConfiguraçãoDePreçoAplicada;

        /// <summary>
        /// Base price the discounts apply to, copied from the product's PreçoComConfiguraçãoGeral
        /// on arrival and written back to it on save.
        /// </summary>
        public decimal PreçoComConfiguraçãoDePreçoAplicada
        {
            get => _precoComConfiguraçãoDePreçoAplicada;
            set
            {
                if (decimal.Equals(_precoComConfiguraçãoDePreçoAplicada, value))
                {
                    return;
                }

                _precoComConfiguraçãoDePreçoAplicada = value;
                RaisePropertyChanged(nameof(ValorFinalConfiguraçãoDePreço));
                RaisePropertyChanged(nameof(ValorDescontoReaisÉInvalido));
                RaisePropertyChanged(nameof(BotãoSalvarEstáHabilitado));
                RaisePropertyChanged(nameof(PreçoComConfiguraçãoDePreçoAplicada));
            }
        }

        /// <summary>
        /// Rounds to two places with decimal.Round's default midpoint-to-even rule. As a side
        /// effect it records the result in _últimoValorDaConfiguraçãoDePreço, which
        /// AnimarValorTotal uses as the previous value. Example: base 200, 10% and R$15 give 200 -
        /// 20 - 15 = 165.00.
        /// </summary>
        public decimal ValorFinalConfiguraçãoDePreço
        {
            get
            {
                var valorFinal = decimal.Round(AplicarDescontos(),2);
                _últimoValorDaConfiguraçãoDePreço = valorFinal;

                return _últimoValorDaConfiguraçãoDePreço;
            }
        }

        /// <summary>
        /// A percentage above 100 would make the discounted price negative: 150% of 200 is 300,
        /// leaving -100.
        /// </summary>
        public bool ValorDescontoPorcentagemÉInvalido => ValorDescontoEmPorcentagem > 100;
        
        /// <summary>
        /// The reais discount may not exceed the price left after the percentage discount: with
        /// base 200 and 10%, anything above 180 is invalid. With no product set the limit is 0, so
        /// any positive value is invalid.
        /// </summary>
        public bool ValorDescontoReaisÉInvalido => ValorDescontoEmReais > 0 && ValorDescontoEmReais > AplicarDescontoPorPorcentagem();
        
        /// <summary>
        /// Saving needs at least one positive discount and neither value invalid; zero in both
        /// keeps the button disabled.
        /// </summary>
        public bool BotãoSalvarEstáHabilitado => (ValorDescontoEmPorcentagem > 0 || ValorDescontoEmReais > 0) &&
                                                 !ValorDescontoPorcentagemÉInvalido &&
                                                 !ValorDescontoReaisÉInvalido;

        public ICommand AnimarValorTotalCommand { get; }

        public ICommand SalvarConfiguraçãoDePreçoCommand { get; }

        public ConfiguraçãoPreçoProdutoPageViewModel(IConfiguraçãoPreçoProdutosRepositório configuraçõesPreçoProdutosRepositório,
            INavigationService navigationService,
            IEventAggregator eventAggregator,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IConfiguraçõesRepositório configuraçõesRepositório,
            IPreferences preferences,
            IScheduler scheduler)
        {
            _configuraçõesPreçoProdutosRepositório = configuraçõesPreçoProdutosRepositório;
            _navigationService = navigationService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _deviceService = deviceService;
            _configuraçõesRepositório = configuraçõesRepositório;
            _preferences = preferences;
            _scheduler = scheduler;

            AnimarValorTotalCommand = new Command(() => AnimarValorTotal());
            SalvarConfiguraçãoDePreçoCommand = new Command(async () => await SalvarConfiguraçãoDePreço());
        }

        /// <summary>
        /// _configuraçãoSalva is set by a successful save and stops OnNavigatedFrom from storing a
        /// draft. _configuraçãoSalvaNoBanco is the baseline for detecting edits and is set by
        /// whichever configuration was last applied, stored or draft.
        /// </summary>
        private bool _configuraçãoSalva;
        private ConfiguraçãoPreçoProduto _configuraçãoSalvaNoBanco;
        private decimal _últimoValorDaConfiguraçãoDePreço;

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
            // Re-enables the menu gesture that OnNavigatedTo disabled while this page is shown.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(true);

            // A draft is kept only when nothing was saved, the values differ from the baseline and
            // at least one discount is positive. It is stored as JSON under a single preferences
            // key, so it replaces any draft kept for another product.
            if (!_configuraçãoSalva && DadosSalvosForamAlterados())
            {
                if (ValorDescontoEmReais > 0 || ValorDescontoEmPorcentagem > 0)
                {
                    _preferences.Set("ConfiguraçãoPreçoProdutoEmAndamento", JsonConvert.SerializeObject(ObterConfiguraçãoPreçoProduto()));
                }
            }
        }

        public async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Disables the menu gesture while this page is shown; OnNavigatedFrom turns it back
            // on.
            _eventAggregator.GetEvent<HabilitarGestoMenuEvent>().Publish(false);

            // Returns early when there are no parameters, when the value under ProdutoSelecionado
            // reads as true as a bool, or when reading it as a ProdutoViewModel gives null; the
            // last check also assigns Produto inside the condition.
            if (parameters == null
            || parameters.GetValueOrDefault<bool>("ProdutoSelecionado")
            || (Produto = parameters.GetValueOrDefault<ProdutoViewModel>("ProdutoSelecionado")) == null)
            {
                return;
            }

            // The stored configuration is loaded first and the draft second. Both apply their
            // values through BeginInvokeOnMainThread, and the draft's call is queued after the
            // stored one, so a matching draft's values are set last.
            await ObterConfiguraçãoSalvaNoBanco(Produto);

            RecuperarConfiguraçãoEmAndamento(Produto.CódigoProduto, Produto.CódigoCor);
        }

        private bool DadosSalvosForamAlterados()
        {
            // With no stored configuration, the null-conditional side is null and compares as
            // different from any decimal, so the values always count as changed; OnNavigatedFrom's
            // positive-discount check then decides.
            return _configuraçãoSalvaNoBanco?.DescontoEmReais != ValorDescontoEmReais || _configuraçãoSalvaNoBanco?.DescontoEmPercentual != ValorDescontoEmPorcentagem;
        }

        private async Task ObterConfiguraçãoSalvaNoBanco(ProdutoViewModel produto)
        {
            await ObterValorDoProdutoComConfiguraçãoDePreçoAplicada(produto);

            if (produto != null)
            {
                await ConsultarConfiguraçãoPreçoProduto(produto);
            }
        }

        private async Task ObterValorDoProdutoComConfiguraçãoDePreçoAplicada(ProdutoViewModel produto)
        {
            // Only copies the product's price with the general configuration applied; nothing here
            // is awaited.
            PreçoComConfiguraçãoDePreçoAplicada = produto.PreçoComConfiguraçãoGeral;
        }

        private async Task ConsultarConfiguraçãoPreçoProduto(ProdutoViewModel produto)
        {
            // Looks up by product code and color code; when nothing is stored, the discounts stay
            // as they are.
            var configuraçãoPreçoProduto = await _configuraçõesPreçoProdutosRepositório.ObterConfiguraçãoPreçoProduto(produto.CódigoProduto, produto.CódigoCor);

            if (configuraçãoPreçoProduto != null)
            {
                _deviceService.BeginInvokeOnMainThread(() => SetarValoresDaConfiguraçãoDePreço(configuraçãoPreçoProduto));
            }
        }

        private void RecuperarConfiguraçãoEmAndamento(int códigoDoProduto, int? códigoCor)
        {
            // Reads the draft written by OnNavigatedFrom; a missing or empty value means there is
            // nothing to restore.
            var configuraçãoPreçoProdutoSerializada = _preferences.Get("ConfiguraçãoPreçoProdutoEmAndamento", (string)null);

            if (string.IsNullOrEmpty(configuraçãoPreçoProdutoSerializada))
            {
                return;
            }

            var configuraçãoPreçoProduto = JsonConvert.DeserializeObject<ConfiguraçãoPreçoProduto>(configuraçãoPreçoProdutoSerializada);

            // A draft for a different product or color is ignored and left in preferences.
            if (configuraçãoPreçoProduto.CódigoProduto != códigoDoProduto
                || configuraçãoPreçoProduto.CódigoCor != códigoCor)
            {
                return;
            }

            _deviceService.BeginInvokeOnMainThread(() => SetarValoresDaConfiguraçãoDePreço(configuraçãoPreçoProduto));
        }

        /// <summary>
        /// Runs on the main thread so the bound properties change there. Setting the baseline after
        /// the discounts makes the applied values count as unchanged, and the total animation is
        /// then triggered.
        /// </summary>
        private async void SetarValoresDaConfiguraçãoDePreço(ConfiguraçãoPreçoProduto configuraçãoPreçoProduto)
        {
            ValorDescontoEmReais = configuraçãoPreçoProduto.DescontoEmReais;

            ValorDescontoEmPorcentagem = configuraçãoPreçoProduto.DescontoEmPercentual;

            _configuraçãoSalvaNoBanco = configuraçãoPreçoProduto;

            AnimarValorTotalCommand.Execute(null);
        }

        private async Task SalvarConfiguraçãoDePreço()
        {
            // Returns without changes if the user declines the dialog.
            if (!await _pageDialogService.DisplayAlertAsync(AppResources.SalvarConfiguraçãoPreço,
                AppResources.AvisoSalvarConfiguraçãoPreço,
                AppResources.Salvar,
                AppResources.Não))
                return;

            var novaConfiguraçãoPreçoProduto = ObterConfiguraçãoPreçoProduto();

            _configuraçãoSalva = await _configuraçõesPreçoProdutosRepositório.InserirOuAtualizarConfiguraçãoPreçoProduto(novaConfiguraçãoPreçoProduto);

            // On a failed write the page stays open and the draft is kept.
            if (!_configuraçãoSalva)
                return;

            _preferences.Remove("ConfiguraçãoPreçoProdutoEmAndamento");

            // The product carries the new final price and base price back to the previous page
            // through the ProdutoComConfiguraçãoPreçoEditada parameter.
            Produto.Preço = ValorFinalConfiguraçãoDePreço;
            Produto.PreçoComConfiguraçãoGeral = PreçoComConfiguraçãoDePreçoAplicada;

            await _scheduler.TriggerSincronizadoresConfiguraçãoPreçoProduto();

            var result = await _navigationService.GoBackAsync(new NavigationParameters
            {
                { "ProdutoComConfiguraçãoPreçoEditada", Produto }
            });
        }

        /// <summary>
        /// Builds the record from the current product and discounts, always marked active; both
        /// saving and the draft use it.
        /// </summary>
        private ConfiguraçãoPreçoProduto ObterConfiguraçãoPreçoProduto()
        {
            return new ConfiguraçãoPreçoProduto
            {
                CódigoProduto = Produto.CódigoProduto,
                CódigoCor = Produto.CódigoCor,
                Ativo = true,
                DescontoEmPercentual = ValorDescontoEmPorcentagem,
                DescontoEmReais = ValorDescontoEmReais
            };
        }

        private void AnimarValorTotal()
        {
            // The object initializer evaluates ValorAnterior before ValorAtual, so the previous
            // value is read before the ValorFinalConfiguraçãoDePreço getter overwrites it with the
            // current one.
            _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>().Publish(new AlteraçãoDeValorAnimadoPayload
            {
                ValorAnterior = _últimoValorDaConfiguraçãoDePreço,
                ValorAtual = ValorFinalConfiguraçãoDePreço
            });
        }

        /// <summary>
        /// Returns the base price minus the percentage discount, or 0 when there is no product.
        /// Example: base 80 and 25% give 80 - 20 = 60.
        /// </summary>
        private decimal AplicarDescontoPorPorcentagem()
        {
            if (Produto == null)
            {
                return 0;
            }

            var desconto = PreçoComConfiguraçãoDePreçoAplicada * (ValorDescontoEmPorcentagem / 100);

            var valorComDesconto = PreçoComConfiguraçãoDePreçoAplicada - desconto;

            return valorComDesconto;
        }

        private decimal AplicarDescontos()
        {
            // The result is not rounded here; ValorFinalConfiguraçãoDePreço rounds it.
            return AplicarDescontoPorPorcentagem() - ValorDescontoEmReais;
        }
    }
}
