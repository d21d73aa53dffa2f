/*
 * Turns a scroll view's position into a 0-to-1 measure of how near the user is to the bottom, and
 * raises ScrolledToBottom when that measure drops into the last 20%. Each Scrolled callback
 * computes the measure and passes it to processScrolledToBottomArgs, which drops small changes and
 * records accepted values in static fields. The fire method then checks the crossing condition on
 * the returned args. Bindable properties carry the product array, a loading flag, a promotion flag
 * and a next-page address. Setting a new product array clears the loading flag, and the promotion
 * flag shows or hides a label and a box.
 */
using Eldavo.RalveNix.Core.Controles.ListaDeProdutosCollectionControleViewModels;
using Eldavo.RalveNix.Core.Produtos.Models;
using System;

using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosCollectionControle : ContentView {
        /// <summary>
        /// Defaults to null and has no change callback.
        /// </summary>
        public static readonly BindableProperty EnderecoDaProximaPaginaProperty =
            BindableProperty.Create("EnderecoDaProximaPagina", typeof(string), typeof(ListaDeProdutosCollectionControle), null);

        public static readonly BindableProperty ArtigosEmPromocaoProperty =
            BindableProperty.Create("ArtigosEmPromocao",
                typeof(bool), typeof(ListaDeProdutosCollectionControle),
                defaultValue: false, propertyChanged: ArtigosEmPromocaoPropertyChanged);

        public static readonly BindableProperty ProdutosProperty =
                BindableProperty.Create("Produtos",
                    typeof(Produto[]), typeof(ListaDeProdutosCollectionControle),
                    propertyChanged: OnProdutosPropertyChanged);

        /// <summary>
        /// Defaults to false, and OnProdutosPropertyChanged sets it back to false whenever Produtos
        /// changes.
        /// </summary>
        public static readonly BindableProperty CarregandoMaisDadosProperty =
        BindableProperty.Create("CarregandoMaisDados",
            typeof(bool), typeof(ListaDeProdutosCollectionControle),
            propertyChanged: OnCarregandoMaisDadosChanged);

        /// <summary>
        /// Raised from the Scrolled handler with a ScrolledToBottomEventArgs as its argument.
        /// </summary>
        public event EventHandler ScrolledToBottom;

        public ListaDeProdutosCollectionControle() {
            InitializeComponent();
        }

        public bool ArtigosEmPromocao {
            get => (bool)GetValue(ArtigosEmPromocaoProperty);
            set => SetValue(ArtigosEmPromocaoProperty, value);
        }

        public Produto[] Produtos {
            get => (Produto[])GetValue(ProdutosProperty);
            set => SetValue(ProdutosProperty, value);
        }

        public bool CarregandoMaisDados {
            get => (bool)GetValue(CarregandoMaisDadosProperty);
            set => SetValue(CarregandoMaisDadosProperty, value);
        }

        public string EnderecoDaProximaPagina {
            get => (string)GetValue(EnderecoDaProximaPaginaProperty);
            set => SetValue(EnderecoDaProximaPaginaProperty, value);
        }

        /// <summary>
        /// Example: with content 3000 high, a viewport of 1000 and ScrollY 1850, 150 remains, which
        /// normalizes to 0.15. At the top, with ScrollY 0, 2000/1000 is clamped to 1.
        /// </summary>
        private void MyScrollView_Scrolled(object sender, ScrolledEventArgs e) {
            // Find how far from the bottom the user is.
            var remainingScrollableArea = MyScrollView.ChildSize.Height - MyScrollView.Height - MyScrollView.ScrollY;
            // Ensure the value is between 0 and 1.
            var normalizedScrollProximity = Math.Max(0, Math.Min(1, remainingScrollableArea / MyScrollView.Height));

            // Build the event arguments based on how close the user is, now and in the past.
            ScrolledToBottomEventArgs newArgs = processScrolledToBottomArgs((float)normalizedScrollProximity);

            // Fire an event when the scrolled proximity gets within the proximity threshold and the past proximity is over the threshold.
            if (newArgs != null) {
                fireScrolledToBottomWithinProximityThreshold(newArgs);
            }
        }

        /// <summary>
        /// These are static, so every instance of the control shares one proximity history and one
        /// threshold.
        /// </summary>
        private static ScrolledToBottomEventArgs lastProximityEventArgs { get; set; } = ScrolledToBottomEventArgs.Zero;
        private static float currentProximity { get; set; } = new();
        private static float previousProximity { get; set; } = new();
        private static float proximityThreshold { get; set; } = 0.2f;

        private static ScrolledToBottomEventArgs processScrolledToBottomArgs(float normalizedScrollProximity) {
            // The stored currentProximity, the value accepted last time, becomes the args'
            // previous proximity before it is overwritten below.
            ScrolledToBottomEventArgs args = new(normalizedScrollProximity, currentProximity, proximityThreshold);

            // Ignores changes of less than 5% since the last proximity.
            if (Math.Abs(lastProximityEventArgs.CurrentProximity - args.CurrentProximity) < 0.05f) {
                // The comparison is against the last accepted value, not the last raw one, so slow
                // scrolling in 1% steps still yields args once the total drift reaches 0.05.
                return null;
            }

            previousProximity = currentProximity;
            currentProximity = normalizedScrollProximity;

            lastProximityEventArgs = args;
            return args;
        }

        /// <summary>
        /// Fires only on a downward crossing. With threshold 0.2, a move from 0.3 to 0.15 fires. A
        /// following move to 0.1 has previous 0.15, which is not above 0.2, so it does not fire
        /// again until an accepted value above 0.2 is recorded first.
        /// </summary>
        private void fireScrolledToBottomWithinProximityThreshold(ScrolledToBottomEventArgs args) {
            if (args.WithingProximityThreshold && args.PreviousProximityShreshold)
                ScrolledToBottom?.Invoke(this, args);
        }

        /// <summary>
        /// Resets CarregandoMaisDados to false through its setter whenever Produtos changes.
        /// </summary>
        private static void OnProdutosPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var controle = (ListaDeProdutosCollectionControle)bindable;
            controle.CarregandoMaisDados = false;
        }

        /// <summary>
        /// Returns early while LblArtigosEmPromocao is unassigned; otherwise the label and the box
        /// both follow the new bool.
        /// </summary>
        private static void ArtigosEmPromocaoPropertyChanged(BindableObject bindable, object oldValue, object newValue) {
            var controle = (ListaDeProdutosCollectionControle)bindable;
            if (controle.LblArtigosEmPromocao == null)
                return;

            controle.LblArtigosEmPromocao.IsVisible = (bool)newValue;
            controle.BoxArtigosEmPromocao.IsVisible = (bool)newValue;
        }

        private static void OnCarregandoMaisDadosChanged(BindableObject bindable, object oldValue, object newValue) {
            var controle = (ListaDeProdutosCollectionControle)bindable;
            if (controle.LblCarregandoMaisDados == null) {
                return;
            }            
        }
  }
}

namespace Eldavo.RalveNix.Core.Controles.ListaDeProdutosCollectionControleViewModels {
    public class ScrolledToBottomEventArgs : EventArgs {
        /// <summary>
        /// The -1 current proximity is at least 1 away from any clamped value in 0..1, so the first
        /// scroll always passes the 5% filter.
        /// </summary>
        public static ScrolledToBottomEventArgs Zero { get; } = new ScrolledToBottomEventArgs(-1.0f, -1.0f, 0);

        public ScrolledToBottomEventArgs(float currentProximity, float previousProximity, float proximityShreshold) {
            CurrentProximity = currentProximity;
            PreviousProximity = previousProximity;
            ProximityShreshold = proximityShreshold;
        }

        public float CurrentProximity { get; set; }
        public float PreviousProximity { get; set; }
        public float ProximityShreshold { get; set; }

        /// <summary>
        /// Being at the threshold counts as within it, while the previous value must be strictly
        /// above it. So exactly 0.2 counts as inside on both checks.
        /// </summary>
        public bool WithingProximityThreshold =>
            CurrentProximity <= ProximityShreshold;

        public bool PreviousProximityShreshold =>
            PreviousProximity > ProximityShreshold;

        public override string ToString() {
            return $"[ScrolledToBottomEventArgs: CurrentProximity={CurrentProximity}, PreviousProximity={PreviousProximity}, ProximityShreshold={ProximityShreshold}, WithingProximityThreshold={WithingProximityThreshold}, PreviousProximityShreshold={PreviousProximityShreshold}]";
        }
    }
}
