/*
 * Animates a label's currency total on a receivables filter page each time a FiltroRecebíveisEvent
 * is published, counting from the payload's previous value to its current one. The page subscribes
 * when it appears and unsubscribes when it disappears. The stored token keeps repeated appearances
 * to a single handler. On each frame the interpolated value is passed through the page's
 * decimal-to-currency converter before it is shown.
 */
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using System;
using Xamanimation.Helpers;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class FiltroContasAReceberPage : ContentPage
    {
        IEventAggregator _eventAggregator;
        SubscriptionToken _animaçãoSubscriptionToken;

        public FiltroContasAReceberPage()
        {
            InitializeComponent();

            _eventAggregator = Prism.DryIoc.PrismContainerExtension.Current.Resolve<IEventAggregator>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_animaçãoSubscriptionToken is null)
            {
                _animaçãoSubscriptionToken = _eventAggregator.GetEvent<FiltroRecebíveisEvent>().Subscribe(AnimarValorTotal);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_animaçãoSubscriptionToken is not null)
            {
                _eventAggregator.GetEvent<FiltroRecebíveisEvent>().Unsubscribe(_animaçãoSubscriptionToken);

                _animaçãoSubscriptionToken = null;
            }
        }

        private void AnimarValorTotal(FiltroRecebíveisPayload alteraçãoCarrinho)
        {
            // The callback holds only a weak reference, so once the label has been collected,
            // later frames skip the update.
            var weakView = new WeakReference<Label>(total);

            var converter = Resources["decimalParaMoedaConverter"] as DecimalParaMoedaConverter;

            void DefinirValorAtual(double valorAtual)
            {
                if (weakView.TryGetTarget(out Label numeroDeCarrinhosLabel))
                {
                    numeroDeCarrinhosLabel.Text = (string)converter.Convert((decimal)valorAtual, typeof(string), null, null);
                }
            }

            Animation animação = new Animation(progress =>
            {
                // Progress runs from 0 to 1, so the text moves from ValorAnterior to ValorAtual.
                DefinirValorAtual(AnimationHelper.GetDoubleValue((double)alteraçãoCarrinho.ValorAnterior, (double)alteraçãoCarrinho.ValorAtual, progress));
            });

            // At 16 ms per frame over 500 ms, the label updates roughly 31 times.
            uint taxa = 16;
            uint length = 500;

            animação.Commit(
                total,
                "AnimaçãoTextoTotal",
                rate: taxa,
                length: length,
                easing: Easing.CubicOut);
        }
    }
}
