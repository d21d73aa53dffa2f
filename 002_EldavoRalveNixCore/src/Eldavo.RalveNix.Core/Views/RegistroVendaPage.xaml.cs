/*
 * Code-behind for a sales page that keeps the product list scrolled to its newest item and
 * animates the total label when the cart changes. The event aggregator comes from the Prism
 * container; OnAppearing subscribes to a scroll event and a cart-change event, and OnDisappearing
 * unsubscribes from both. A null token means "not subscribed", so repeated OnAppearing calls never
 * subscribe twice.
 */
using Prism.DryIoc;
using Prism.Events;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.PubSubEvents;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
	public partial class RegistroVendaPage : ContentPage
	{
		IEventAggregator _eventAggregator;
		SubscriptionToken _scrollSubscriptionToken;
		SubscriptionToken _animaçãoSubscriptionToken;
		public RegistroVendaPage()
		{
			InitializeComponent();
			_eventAggregator = PrismContainerExtension.Current.Resolve<IEventAggregator>();
		}
		protected override void OnAppearing()
		{
			base.OnAppearing();
			
			// The cast gives null if ItemsSource holds some other type, and the initial scroll is
			// then skipped.
			var itens = listaProdutos.ItemsSource as System.Collections.Generic.IEnumerable<VendaProdutoViewModel>;
			if (itens != null && itens.Any())
			{
				listaProdutos.ScrollTo(itens.Last(), ScrollToPosition.MakeVisible, true);
			}

			if (_scrollSubscriptionToken == null)
				_scrollSubscriptionToken = _eventAggregator.GetEvent<ListViewScrollEvent>().Subscribe(ScrollarParaFinalDaLista);
			if (_animaçãoSubscriptionToken==null)
				_animaçãoSubscriptionToken = _eventAggregator.GetEvent<AlteraçãoCarrinhoEvent>().Subscribe(AnimarValorTotal);
		}

		private void AnimarValorTotal(AlteraçãoCarrinhoPayload alteraçãoCarrinho)
		{
			var converter = (Resources["decimalParaMoedaConverter"]as DecimalParaMoedaConverter);
			// Through the weak reference, frames that run after the label has been collected do
			// nothing.
			WeakReference<Label> weakView = new WeakReference<Label>(total);
			Animation animação = new Animation((v) => {
				
				if (weakView.TryGetTarget(out var label))
				{
					var valorInicial = (decimal)alteraçãoCarrinho.Valor;
					// v runs from 0 to 1, so with Valor 10, ValorAdição 5 and v 0.5 the label
					// shows 12.50, truncated to cents.
					var valorFinal = (decimal)alteraçãoCarrinho.Valor + ((decimal)alteraçãoCarrinho.ValorAdição * (decimal)v);
					label.Text = decimal.Floor(valorFinal * 100) / 100 ==  alteraçãoCarrinho.ValorFinal ? alteraçãoCarrinho.ValorFinal.ToString("c") : (decimal.Floor(valorFinal*100)/100).ToString("c");
				
				}
			});
			// Frames come every 16 ms for 500 ms. The finished callback writes ValorFinal exactly,
			// so no mid-way value stays on screen.
			animação.Commit(total, "AnimaçãoTextoTotal", 16, 500, Easing.CubicOut,
				(v, c) =>{
					if (weakView.TryGetTarget(out var label))
					{
						label.Text = alteraçãoCarrinho.ValorFinal.ToString("c");
					}
				},
			   null);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			UnsubscribeToken<ListViewScrollEvent>(ref _scrollSubscriptionToken);
			UnsubscribeToken<AlteraçãoCarrinhoEvent>(ref _animaçãoSubscriptionToken);
		}
		void UnsubscribeToken<T>(ref SubscriptionToken token) where T : EventBase, new()
		{
			if (token != null)
			{
				_eventAggregator.GetEvent<T>().Unsubscribe(token);
				// Clearing the token lets the next OnAppearing subscribe again.
				token = null;
			}
		}

		void ScrollarParaFinalDaLista(object obj)
		{
			if (obj != null)
			{
				listaProdutos.ScrollTo(obj, ScrollToPosition.MakeVisible, true);
			}
		}
	}
}
