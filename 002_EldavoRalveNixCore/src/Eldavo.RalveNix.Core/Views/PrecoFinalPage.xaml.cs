/*
 * Animates a label from the previous cart total to the new total each time a cart-change event
 * arrives, formatting every frame with the page's currency converter resource. The event
 * aggregator is resolved once in the constructor. The subscription is made when the page appears
 * and removed when it disappears, so totals only animate while the page is visible.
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
    public partial class PrecoFinalPage : ContentPage
    {
        private IEventAggregator _eventAggregator;
        private SubscriptionToken _animaçãoSubscriptionToken;

        public PrecoFinalPage()
        {
            InitializeComponent();
            _eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();
        }

        private void AnimarValorTotal(AlteraçãoCarrinhoPayload alteraçãoCarrinho)
        {
            var converter = Resources["decimalParaMoedaConverter"] as DecimalParaMoedaConverter;

            // A weak reference lets the animation callback skip the update if the label has
            // already been collected.
            var weakView = new WeakReference<Label>(total);

            var animation = new Animation(
                x =>
                {
                    if (weakView.TryGetTarget(out var view))
                    {
                        // Both branches move linearly from TotalAnterior at x=0 to Total at x=1.
                        // For example, 10.00 to 20.00 at x=0.5 gives 15.00.
                        var total = alteraçãoCarrinho.AlteraçãoPositiva ? alteraçãoCarrinho.TotalAnterior + (alteraçãoCarrinho.Total - alteraçãoCarrinho.TotalAnterior) * (decimal)x
                                                                        : alteraçãoCarrinho.TotalAnterior - (alteraçãoCarrinho.TotalAnterior - alteraçãoCarrinho.Total) * (decimal)x;

                        total = Math.Round(total, 2);

                        view.Text = (string)converter.Convert(total, typeof(string), null, null);
                    }
                },
                0,
                1);

            // Runs for 500 ms with 16 ms frames, easing out cubically.
            animation.Commit(total, "AnimaçãoTextoTotal", 16, 500, Easing.CubicOut);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_animaçãoSubscriptionToken == null)
            {
                // Passing false holds the handler by weak reference, and the null check prevents
                // subscribing twice.
                _animaçãoSubscriptionToken = _eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Subscribe(AnimarValorTotal, false);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_animaçãoSubscriptionToken != null)
            {
                _eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Unsubscribe(_animaçãoSubscriptionToken);
                // Clearing the token lets the next OnAppearing subscribe again.
                _animaçãoSubscriptionToken = null;
            }
        }
    }
}
