/*
 * Declares the bindable properties of a product-list content view: commands for filtering,
 * sorting, catalogue, search, selection and scrolling, visibility flags, a header title, an
 * empty-list message and two layout integers. Each static field registers one property with the
 * Xamarin.Forms property system. The instance property of the matching name reads and writes that
 * property through GetValue and SetValue, so values from code, styles or bindings land in one
 * per-instance store and raise change notifications. Every property defaults to two-way binding.
 * Defaults are null for commands and strings, false for flags, and 6 and 2 for the integers.
 */
using Eldavo.RalveNix.Core.Helpers;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        /// <summary>
        /// Every registration below follows this pattern. The name passed in is the one bindings
        /// and PropertyChanged events use, and the return type fixes the accepted values. TwoWay
        /// means a binding written without an explicit Mode also copies changes made on the control
        /// back into its source. No propertyChanged or validateValue callback is given, so setting
        /// the value only stores it. With the null default, reading FiltrarPorStatusCommand before
        /// anything is bound or assigned returns null.
        /// </summary>
        public static readonly BindableProperty FiltrarPorStatusCommandProperty = BindableProperty.Create(propertyName: nameof(FiltrarPorStatusCommand), returnType: typeof(ICommand), declaringType: typeof(ListaDeProdutosFiltrosCollectionControle), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The field is static, so this descriptor is shared by all instances of the control, while
        /// each instance keeps its own command value in its bindable store.
        /// </summary>
        public static readonly BindableProperty FiltrarPorEstoqueCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorEstoqueCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The identifier contains an accented letter, which C# allows. nameof passes it through
        /// unchanged, so any lookup or binding by name must use the same accented spelling.
        /// </summary>
        public static readonly BindableProperty FiltrarPorFamíliaCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorFamíliaCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Held apart from the FiltroColeçãoSelecionado flag further down. With no callbacks
        /// linking them, assigning this command never changes that flag, nor does the flag change
        /// the command.
        /// </summary>
        public static readonly BindableProperty FiltrarPorColeçãoCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorColeçãoCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Like the collection filter, this command is independent of its
        /// FiltroMaisFiltrosSelecionado flag, and each must be set on its own.
        /// </summary>
        public static readonly BindableProperty FiltrarPorMaisFiltrosCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorMaisFiltrosCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Independent of ExibirFiltroPorOrdenacao, so a sort command can be bound while that flag
        /// stays false, and the reverse.
        /// </summary>
        public static readonly BindableProperty OrdenarProdutosCommandProperty = BindableProperty.Create(
       propertyName: nameof(OrdenarProdutosCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The default is a boxed false rather than null, so the (bool) cast in the ExibirFiltros
        /// getter is given a bool even when nothing has been set.
        /// </summary>
        public static readonly BindableProperty ExibirFiltrosProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltros),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The field is named ExibirFiltroEstoqueProperty but registers the name
        /// ExibirFiltroPorEstoque. Change notifications and name-based lookups report
        /// ExibirFiltroPorEstoque, while code that refers to the field uses the shorter name.
        /// </summary>
        public static readonly BindableProperty ExibirFiltroEstoqueProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltroPorEstoque),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Registers under ExibirFiltroPorOrdenacao, which differs from the field name in the same
        /// way as the stock flag above.
        /// </summary>
        public static readonly BindableProperty ExibirFiltroOrdenacaoProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltroPorOrdenacao),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Until set, consumers receive null, not an empty string.
        /// </summary>
        public static readonly BindableProperty MensagemListaVaziaProperty = BindableProperty.Create(
       propertyName: nameof(MensagemListaVazia),
       returnType: typeof(string),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Kept separate from MensagemListaVazia. Assigning a message does not turn this flag on,
        /// because nothing here connects the two.
        /// </summary>
        public static readonly BindableProperty ExibirMensagemListaVaziaProperty = BindableProperty.Create(
       propertyName: nameof(ExibirMensagemListaVazia),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Null until set, and independent of ExibirTítuloHeader, which has its own false default.
        /// </summary>
        public static readonly BindableProperty TítuloHeaderProperty = BindableProperty.Create(
       propertyName: nameof(TítuloHeader),
       returnType: typeof(string),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// A plain flag stored beside CatálogoCommand. Because the binding is two-way, a change
        /// made on the control side is written back to a source bound without an explicit mode.
        /// </summary>
        public static readonly BindableProperty CatálogoSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(CatálogoSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CatálogoCommandProperty = BindableProperty.Create(
       propertyName: nameof(CatálogoCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Two-way like the rest, so if the control flips this flag, a default-mode binding updates
        /// the source as well.
        /// </summary>
        public static readonly BindableProperty FiltroColeçãoSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(FiltroColeçãoSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltroMaisFiltrosSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(FiltroMaisFiltrosSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Null until bound or assigned, like every command property in this class.
        /// </summary>
        public static readonly BindableProperty AbrirPesquisaCommandProperty = BindableProperty.Create(
       propertyName: nameof(AbrirPesquisaCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirTítuloHeaderProperty = BindableProperty.Create(
       propertyName: nameof(ExibirTítuloHeader),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to false, like the other flags, until a binding or code sets it.
        /// </summary>
        public static readonly BindableProperty ExibirDadosDoEstoqueProperty = BindableProperty.Create(
       propertyName: nameof(ExibirDadosDoEstoque),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);
        
        /// <summary>
        /// This is the control's own property on a ContentView. It shares a name with a
        /// CollectionView member but is not linked to any CollectionView by the code here.
        /// </summary>
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(
       propertyName: nameof(SelectionChangedCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(
       propertyName: nameof(RemainingItemsThresholdReachedCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Integer property defaulting to 6 for every instance that never sets it. Without
        /// validation or coercion, zero, negative or very large values are stored exactly as given.
        /// </summary>
        public static readonly BindableProperty ItensRestantesScrollProperty = BindableProperty.Create(
       propertyName: nameof(ItensRestantesScroll),
       returnType: typeof(int),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: 6,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defaults to 2. Like ItensRestantesScroll it accepts any int unchanged, including zero or
        /// negatives.
        /// </summary>
        public static readonly BindableProperty ColunasLayoutProperty = BindableProperty.Create(
       propertyName: nameof(ColunasLayout),
       returnType: typeof(int),
       declaringType: typeof(ListaDeProdutosFiltrosCollectionControle),
       defaultValue: 2,
       defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The wrappers hold no logic beyond GetValue and SetValue. Xamarin.Forms bindings set the
        /// bindable property directly rather than through these setters, so code added to a setter
        /// would not run on binding updates.
        /// </summary>
        public ICommand FiltrarPorStatusCommand { get => (ICommand)GetValue(FiltrarPorStatusCommandProperty); set => SetValue(FiltrarPorStatusCommandProperty, value); }
        public ICommand FiltrarPorEstoqueCommand { get => (ICommand)GetValue(FiltrarPorEstoqueCommandProperty); set => SetValue(FiltrarPorEstoqueCommandProperty, value); }
        public ICommand FiltrarPorFamíliaCommand { get => (ICommand)GetValue(FiltrarPorFamíliaCommandProperty); set => SetValue(FiltrarPorFamíliaCommandProperty, value); }
        public ICommand FiltrarPorColeçãoCommand { get => (ICommand)GetValue(FiltrarPorColeçãoCommandProperty); set => SetValue(FiltrarPorColeçãoCommandProperty, value); }
        public ICommand FiltrarPorMaisFiltrosCommand { get => (ICommand)GetValue(FiltrarPorMaisFiltrosCommandProperty); set => SetValue(FiltrarPorMaisFiltrosCommandProperty, value); }
        public ICommand OrdenarProdutosCommand { get => (ICommand)GetValue(OrdenarProdutosCommandProperty); set => SetValue(OrdenarProdutosCommandProperty, value); }
        public bool ExibirFiltros { get => (bool)GetValue(ExibirFiltrosProperty); set => SetValue(ExibirFiltrosProperty, value); }
        /// <summary>
        /// Reads and writes ExibirFiltroEstoqueProperty even though the property name carries the
        /// extra word, matching the name registered for that field.
        /// </summary>
        public bool ExibirFiltroPorEstoque { get => (bool)GetValue(ExibirFiltroEstoqueProperty); set => SetValue(ExibirFiltroEstoqueProperty, value); }
        /// <summary>
        /// Wraps ExibirFiltroOrdenacaoProperty, whose registered name is this property's name.
        /// </summary>
        public bool ExibirFiltroPorOrdenacao { get => (bool)GetValue(ExibirFiltroOrdenacaoProperty); set => SetValue(ExibirFiltroOrdenacaoProperty, value); }
        /// <summary>
        /// The string cast passes null through, so callers see null until a message is set.
        /// </summary>
        public string MensagemListaVazia { get => (string)GetValue(MensagemListaVaziaProperty); set => SetValue(MensagemListaVaziaProperty, value); }
        public bool ExibirMensagemListaVazia { get => (bool)GetValue(ExibirMensagemListaVaziaProperty); set => SetValue(ExibirMensagemListaVaziaProperty, value); }
        public string TítuloHeader { get => (string)GetValue(TítuloHeaderProperty); set => SetValue(TítuloHeaderProperty, value); }
        public bool CatálogoSelecionado { get => (bool)GetValue(CatálogoSelecionadoProperty); set => SetValue(CatálogoSelecionadoProperty, value); }
        public ICommand CatálogoCommand { get => (ICommand)GetValue(CatálogoCommandProperty); set => SetValue(CatálogoCommandProperty, value); }
        public bool FiltroColeçãoSelecionado { get => (bool)GetValue(FiltroColeçãoSelecionadoProperty); set => SetValue(FiltroColeçãoSelecionadoProperty, value); }
        public bool FiltroMaisFiltrosSelecionado { get => (bool)GetValue(FiltroMaisFiltrosSelecionadoProperty); set => SetValue(FiltroMaisFiltrosSelecionadoProperty, value); }
        public ICommand AbrirPesquisaCommand { get => (ICommand)GetValue(AbrirPesquisaCommandProperty); set => SetValue(AbrirPesquisaCommandProperty, value); }
        public bool ExibirTítuloHeader { get => (bool)GetValue(ExibirTítuloHeaderProperty); set => SetValue(ExibirTítuloHeaderProperty, value); }
        public bool ExibirDadosDoEstoque { get => (bool)GetValue(ExibirDadosDoEstoqueProperty); set => SetValue(ExibirDadosDoEstoqueProperty, value); }
        /// <summary>
        /// Returns null until a command is supplied, so any caller of this getter has to allow for
        /// a missing command.
        /// </summary>
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
        public ICommand RemainingItemsThresholdReachedCommand { get => (ICommand)GetValue(RemainingItemsThresholdReachedCommandProperty); set => SetValue(RemainingItemsThresholdReachedCommandProperty, value); }
        /// <summary>
        /// The (int) unboxing cast relies on the stored value being an int, which the int default
        /// provides until a value is set.
        /// </summary>
        public int ItensRestantesScroll { get => (int)GetValue(ItensRestantesScrollProperty); set => SetValue(ItensRestantesScrollProperty, value); }
        /// <summary>
        /// Returns 2 until set. A two-way binding without an explicit mode sends any value the
        /// control assigns back to its source.
        /// </summary>
        public int ColunasLayout { get => (int)GetValue(ColunasLayoutProperty); set => SetValue(ColunasLayoutProperty, value); }
    }
}
