/*
 * A Xamarin.Forms page that focuses its search field whenever it appears and, through a Prism
 * event aggregator, listens for a boolean event that turns underlining of the add-products button
 * on or off. Four bindable properties are exposed through CLR wrappers that skip unchanged values
 * before calling SetValue and raising PropertyChanged.
 */
using System;
using Prism.Events;
using Eldavo.RalveNix.Core.PubSubEvents;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuscaProdutosComponente : ContentPage
	{
		private readonly IEventAggregator _eventAggregator;
		/// <summary>
		/// Kept across appearances so that the ??= in OnAppearing subscribes only while this token
		/// is null, which avoids stacking duplicate handlers when the page reappears.
		/// </summary>
		private SubscriptionToken _alterarSublinhadoSubscriptionToken;

		public BuscaProdutosComponente(IEventAggregator eventAggregator)
		{
			InitializeComponent();

			_eventAggregator = eventAggregator;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The null-conditional call skips focusing when the XAML field is not available.
			campoBusca?.Focus();

			_alterarSublinhadoSubscriptionToken ??= _eventAggregator.GetEvent<AlterarSublinhadoEvent>()
									 .Subscribe(HandleEventoAlterarSublinhado);
		}

		/// <summary>
		/// Example: a true payload sets TextDecorations.Underline on the button, and false sets
		/// TextDecorations.None.
		/// </summary>
		private void HandleEventoAlterarSublinhado(bool manterSublinhado)
		{
			var textoSublinhado = manterSublinhado
							   ? TextDecorations.Underline
							   : TextDecorations.None;

			botãoAdicionarProdutos.TextDecorations = textoSublinhado;
		}

		public Command SelectionChangedCommand
		{
			get => GetValue(SelectionChangedCommandProperty) as Command;
			set
			{
				// Returning early on an equal command keeps an unchanged assignment from setting
				// the value again or raising PropertyChanged.
				if (Equals(SelectionChangedCommand, value))
					return;

				SetValue(SelectionChangedCommandProperty, value);
				OnPropertyChanged(nameof(SelectionChangedCommand));
			}
		}
		public Command RemainingItemsThresholdReachedCommand
		{
			get => GetValue(RemainingItemsThresholdReachedCommandProperty) as Command;
			set
			{
				if (Equals(RemainingItemsThresholdReachedCommand, value))
					return;

				SetValue(RemainingItemsThresholdReachedCommandProperty, value);
				OnPropertyChanged(nameof(RemainingItemsThresholdReachedCommand));
			}
		}

		/// <summary>
		/// The default value of 6 comes from the registration of ItensRestantesScrollProperty
		/// below.
		/// </summary>
		public int ItensRestantesScroll
		{
			get => (int)GetValue(ItensRestantesScrollProperty);
			set
			{
				if (ItensRestantesScroll == value)
					return;

				SetValue(ItensRestantesScrollProperty, value);
				OnPropertyChanged(nameof(ItensRestantesScroll));
			}
		}

		/// <summary>
		/// The default value of 2 comes from the registration of ColunasLayoutProperty below.
		/// </summary>
		public int ColunasLayout
		{
			get => (int)GetValue(ColunasLayoutProperty);
			set
			{
				if (ColunasLayout == value)
					return;

				SetValue(ColunasLayoutProperty, value);
				OnPropertyChanged(nameof(ColunasLayout));
			}
		}

		/// <summary>
		/// Registered with BindingMode.TwoWay, so bindings that use the default mode can flow
		/// values in both directions.
		/// </summary>
		public static readonly BindableProperty SelectionChangedCommandProperty =
			BindableProperty.Create(
				nameof(SelectionChangedCommand),
				typeof(System.Windows.Input.ICommand),
				typeof(ListaDeProdutosControle), null, BindingMode.TwoWay);

		public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty =
			BindableProperty.Create(
				nameof(RemainingItemsThresholdReachedCommand),
				typeof(System.Windows.Input.ICommand),
				typeof(ListaDeProdutosControle), null, BindingMode.TwoWay);

		public static readonly BindableProperty ItensRestantesScrollProperty =
			BindableProperty.Create(
				nameof(ItensRestantesScroll),
				typeof(int),
				typeof(ListaDeProdutosControle), 6, BindingMode.TwoWay);

		public static readonly BindableProperty ColunasLayoutProperty =
			BindableProperty.Create(
				nameof(ColunasLayout),
				typeof(int),
				typeof(ListaDeProdutosControle), 2, BindingMode.TwoWay);
	}
}
