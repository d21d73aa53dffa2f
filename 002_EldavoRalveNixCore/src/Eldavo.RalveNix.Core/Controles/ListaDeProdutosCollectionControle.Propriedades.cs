/*
 * Registers the bindable properties for a Xamarin.Forms ContentView partial class that shows a
 * product list. The properties are command slots for filtering, sorting, catalog, search,
 * selection and loading more items, plus flags, texts and numbers for layout. Every registration
 * is one-way and passes no validation, change or coercion callbacks, so values only flow from a
 * binding source into the control and a new value runs no code here. Commands and strings default
 * to null and flags default to false.
 */
namespace Eldavo.RalveNix.Core.Controles
{   
    public partial class ListaDeProdutosCollectionControle : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// The first argument is the property name that bindings and change notifications report.
        /// Keep it equal to the field name minus its Property suffix, because XAML finds a bindable
        /// property by looking up the field named that way.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorStatusCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorStatusCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorEstoqueCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorEstoqueCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorTodosCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorTodosCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// The accented names (Família, Coleção, Título, Catálogo) are part of the registered name.
        /// A binding path or XAML attribute has to spell them with the same characters to match.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorFamíliaCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorFamíliaCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorColeçãoCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorColeçãoCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty FiltrarPorMaisFiltrosCommandProperty = Xamarin.Forms.BindableProperty.Create("FiltrarPorMaisFiltrosCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// Every command slot defaults to null, so until a binding supplies an ICommand there is
        /// nothing for the control to execute.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty OrdenarProdutosCommandProperty = Xamarin.Forms.BindableProperty.Create("OrdenarProdutosCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// With OneWay mode the view model drives this flag. Setting it from inside the control
        /// does not push the value back to the source, and the next source change overwrites it.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ExibirFiltrosProperty = Xamarin.Forms.BindableProperty.Create("ExibirFiltros", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty MensagemListaVaziaProperty = Xamarin.Forms.BindableProperty.Create("MensagemListaVazia", typeof(string), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty ExibirMensagemListaVaziaProperty = Xamarin.Forms.BindableProperty.Create("ExibirMensagemListaVazia", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty TítuloHeaderProperty = Xamarin.Forms.BindableProperty.Create("TítuloHeader", typeof(string), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty CatálogoSelecionadoProperty = Xamarin.Forms.BindableProperty.Create("CatálogoSelecionado", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty CatálogoCommandProperty = Xamarin.Forms.BindableProperty.Create("CatálogoCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// The selected-state flags for the collection filter and the more-filters option are
        /// separate bools. Nothing here makes them exclusive, so both can be true at once.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty FiltroColeçãoSelecionadoProperty = Xamarin.Forms.BindableProperty.Create("FiltroColeçãoSelecionado", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty FiltroMaisFiltrosSelecionadoProperty = Xamarin.Forms.BindableProperty.Create("FiltroMaisFiltrosSelecionado", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty AbrirPesquisaCommandProperty = Xamarin.Forms.BindableProperty.Create("AbrirPesquisaCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty ExibirTítuloHeaderProperty = Xamarin.Forms.BindableProperty.Create("ExibirTítuloHeader", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty ExibirDadosDoEstoqueProperty = Xamarin.Forms.BindableProperty.Create("ExibirDadosDoEstoque", typeof(bool), typeof(ListaDeProdutosControle), false, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// Like the other commands, this one only stores whatever ICommand the source binds.
        /// Nothing in this registration calls it.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty SelectionChangedCommandProperty = Xamarin.Forms.BindableProperty.Create("SelectionChangedCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        public static readonly Xamarin.Forms.BindableProperty RemainingItemsThresholdReachedCommandProperty = Xamarin.Forms.BindableProperty.Create("RemainingItemsThresholdReachedCommand", typeof(System.Windows.Input.ICommand), typeof(ListaDeProdutosControle), null, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// The default is the int literal 6. BindableProperty.Create checks the default value
        /// against the declared return type typeof(int), so a default such as 6.0 would throw while
        /// the static fields initialize.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ItensRestantesScrollProperty = Xamarin.Forms.BindableProperty.Create("ItensRestantesScroll", typeof(int), typeof(ListaDeProdutosControle), 6, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
        
        /// <summary>
        /// Two is the default column count. With no validateValue delegate, values like 0 or
        /// negative numbers are stored as given and are not rejected here.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ColunasLayoutProperty = Xamarin.Forms.BindableProperty.Create("ColunasLayout", typeof(int), typeof(ListaDeProdutosControle), 2, Xamarin.Forms.BindingMode.OneWay, null, null, null, null, null);
    }
}
