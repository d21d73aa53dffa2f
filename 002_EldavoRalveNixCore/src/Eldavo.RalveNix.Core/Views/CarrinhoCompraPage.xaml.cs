/*
 * Keeps the cart's product list scrolled to its end and animates the total label when the cart's
 * value changes. On each appearance the page scrolls to the last product and subscribes to the
 * scroll event and the cart-change event, and on disappearing it unsubscribes from both. Each
 * subscription's token is shared between the two steps and is null whenever that subscription is
 * inactive.
 */
using System;
using System.Globalization;
using System.Linq;
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarrinhoCompraPage : ContentPage
    {
        IEventAggregator _eventAggregator;
        SubscriptionToken _scrollSubscriptionToken;
        SubscriptionToken _animaçãoSubscriptionToken;

        public CarrinhoCompraPage() 
        {
            InitializeComponent();
            listaProdutos.ItemTemplate = new DataTemplate(LoadDataTemplate);

            // The aggregator must be resolved here, before OnAppearing, because subscribing and
            // unsubscribing both go through it.
            _eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var produtos = listaProdutos.ItemsSource as System.Collections.Generic.IEnumerable<SubprodutoViewModel>;

            // If ItemsSource is not a sequence of SubprodutoViewModel, the cast gives null and no
            // scroll happens; an empty list is skipped too.
            if (produtos != null && produtos.Any())
            {
                listaProdutos.ScrollTo(produtos.Last(), ScrollToPosition.End, true);
            }

            // The null check keeps one subscription per event while the page is shown.
            if (_scrollSubscriptionToken is null)
                _scrollSubscriptionToken = _eventAggregator.GetEvent<ListViewScrollEvent>().Subscribe(ScrollarParaFinalDaLista);

            if (_animaçãoSubscriptionToken is null)
                _animaçãoSubscriptionToken = _eventAggregator.GetEvent<AlteraçãoCarrinhoCompraEvent>().Subscribe(AnimarValorTotal);

        }

        void AnimarValorTotal(AlteraçãoCarrinhoCompraPayload alteraçãoCarrinho)
        {
            var converter = this.Resources["decimalParaMoedaConverter"] as DecimalParaMoedaConverter;

            // The animation callbacks reach the label only through this weak reference and skip
            // the update once it has been collected.
            var weakView = new WeakReference<Label>(total);

            var animation = new Animation(f => {

                if (weakView.TryGetTarget(out var view))
                {
                    ((Label)view).Text = (string)converter.Convert(alteraçãoCarrinho.ValorDe + (alteraçãoCarrinho.ValorPara - alteraçãoCarrinho.ValorDe) * (decimal)f, typeof(string), null, CultureInfo.CurrentCulture);

                    view.Scale = 1.1 - 0.1 * f;
                }

            }, 0, 1);

            // Updates every 16 ms over 500 ms with cubic-out easing; the finish callback sets the
            // exact final value and resets the scale to 1.
            animation.Commit(total, "AnimaçãoTextoTotal", rate: 16, length: 500, Easing.CubicOut, (v, c) => 
            {
                if (weakView.TryGetTarget(out var view))
                {
                    ((Label)view).Text = (string)converter.Convert(alteraçãoCarrinho.ValorPara, typeof(string), null, CultureInfo.CurrentCulture);

                    view.Scale = 1;
                }

            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnsubscribeToken<ListViewScrollEvent>(ref _scrollSubscriptionToken);
            UnsubscribeToken<AlteraçãoCarrinhoCompraEvent>(ref _animaçãoSubscriptionToken);
        }

        private void UnsubscribeToken<T>(ref SubscriptionToken token) where T : EventBase, new()
        {
            // Clearing the token lets the next OnAppearing subscribe again.
            if (token is object)
            {
                _eventAggregator.GetEvent<T>().Unsubscribe(token);

                token = null;
            }
        }

        void ScrollarParaFinalDaLista(object obj)
        {
            // A null payload is ignored.
            if (obj is object)
            {
                listaProdutos.ScrollTo(obj, ScrollToPosition.End, true);
            }
        }
    }
}
