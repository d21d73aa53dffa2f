/*
 * Shows a total amount that animates from a start value to an end value whenever an
 * AlteraçãoDeValorAnimadoEvent is published through Prism's event aggregator. The page subscribes
 * in OnAppearing and unsubscribes in OnDisappearing, and the stored token links the two steps.
 * Each event starts a 500 ms tween that formats each intermediate decimal with the page's currency
 * converter resource.
 */
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromocaoPage : ContentPage
    {
        private IEventAggregator _eventAggregator;
        private SubscriptionToken _animaçãoSubscriptionToken;

        public PromocaoPage()
        {
            InitializeComponent();
            _eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();

            total.Text = "R$ --,--";
        }

        private void AnimarValorTotal(AlteraçãoDeValorAnimadoPayload alteraçãoPromoção)
        {
            DecimalParaMoedaConverter converter = Resources["decimalParaMoedaConverter"] as DecimalParaMoedaConverter;
            // The label is held weakly so the running animation does not keep it alive; once it is
            // collected, the remaining ticks leave it alone.
            var weakView = new WeakReference<Label>(total);
            Animation animation = new Animation((value) =>
            {
                if (weakView.TryGetTarget(out Label label))
                {
                    // Linear interpolation over the eased progress, e.g. start 10, end 20, value
                    // 0.5 gives 15.
                    var valorAtual = alteraçãoPromoção.ValorInicial + (alteraçãoPromoção.ValorFinal - alteraçãoPromoção.ValorInicial) * (decimal)value;
                    label.Text = converter.Convert(valorAtual, typeof(string), null, null) as string;
                }
            });
            animation.Commit(total, "AnimaçãoTextoTotal", 16, 500, Easing.CubicOut);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            {
                // The null check stops a second subscription when OnAppearing runs again before
                // OnDisappearing.
                if (_animaçãoSubscriptionToken is null)
                    _animaçãoSubscriptionToken = _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>().Subscribe((alteraçãoPromoção) => AnimarValorTotal(alteraçãoPromoção));
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_animaçãoSubscriptionToken is object)
            {
                _eventAggregator.GetEvent<AlteraçãoDeValorAnimadoEvent>().Unsubscribe(_animaçãoSubscriptionToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                _animaçãoSubscriptionToken = null;
            }
        }
    }
}
