/*
 * Animates a currency total label each time an AlteraçãoDeValorAnimadoEvent is published through
 * Prism's event aggregator. The constructor resolves the aggregator from the DryIoc container and
 * shows a placeholder. OnAppearing subscribes and OnDisappearing unsubscribes, so the handler runs
 * only while the page is shown.
 */
using System;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ConfiguraçãoPreçoProdutoPage : ContentPage
    {
        private Prism.Events.IEventAggregator _eventAggregator;
        /// <summary>
        /// Null means no subscription is active. It is set only in OnAppearing and cleared in
        /// OnDisappearing.
        /// </summary>
        private Prism.Events.SubscriptionToken _animaçãoSubscriptionToken;

        private void AnimarValorTotal(AlteraçãoDeValorAnimadoPayload alteraçãoConfiguraçãoPreçoProduto)
        {
            DecimalParaMoedaConverter converter = Resources["decimalParaMoedaConverter"] as DecimalParaMoedaConverter;
            LabelTypeWriter labelTypeWriter = new LabelTypeWriter(total, converter, alteraçãoConfiguraçãoPreçoProduto);
            Animation animaçãoTextoTotal = new Animation(labelTypeWriter.btt);
            // Runs a 500 ms CubicOut animation, with a 16 ms rate giving about 31 steps.
            animaçãoTextoTotal.Commit(total, "AnimaçãoTextoTotal", 16, 500, Easing.CubicOut);
        }

        public ConfiguraçãoPreçoProdutoPage()
        {
            InitializeComponent();

            _eventAggregator = Prism.Ioc.IContainerProviderExtensions.Resolve<Prism.Events.IEventAggregator>(Prism.DryIoc.PrismContainerExtension.Current);
            total.Text = $"R$ --,--";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The null check keeps a repeated appearance from registering the handler twice.
            if (_animaçãoSubscriptionToken == null)
            {
                _animaçãoSubscriptionToken = _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>().Subscribe(AnimarValorTotal);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (_animaçãoSubscriptionToken != null)
            {
                _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>().Unsubscribe(_animaçãoSubscriptionToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                _animaçãoSubscriptionToken = null;
            }
        }
    }
}
