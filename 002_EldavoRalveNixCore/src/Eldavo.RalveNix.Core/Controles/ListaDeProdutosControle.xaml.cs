/*
 * Declares a product-list view that a page drives through bindable properties holding commands,
 * texts and flags, and that pushes each value onto a named child element from its XAML. Each
 * property has a CLR wrapper that returns early on an equal value, stores the value with SetValue,
 * then calls OnPropertyChanged with its own name. The OnPropertyChanged override is where a
 * property name is mapped to its child: texts go to labels, flags go to visibility or Selecionado,
 * and commands go to the filter children's AlteraçãoSelecionadoCommand, a gesture and a behavior.
 * InitializeComponent in the constructor creates those named children.
 */
using Prism.Behaviors;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosControle : ContentView
    {
        /// <summary>
        /// No defaultValue is passed, so every Command property here starts as null until a page
        /// binds or assigns one.
        /// </summary>
        public static readonly BindableProperty FiltrarPorEstoqueCommandProperty = BindableProperty.Create(nameof(FiltrarPorEstoqueCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty FiltrarPorFamíliaCommandProperty = BindableProperty.Create(nameof(FiltrarPorFamíliaCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty FiltrarPorColeçãoCommandProperty = BindableProperty.Create(nameof(FiltrarPorColeçãoCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty FiltrarPorMaisFiltrosCommandProperty = BindableProperty.Create(nameof(FiltrarPorMaisFiltrosCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty OrdenarProdutosCommandProperty = BindableProperty.Create(nameof(OrdenarProdutosCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty ItemTappedCommandProperty = BindableProperty.Create(nameof(ItemTappedCommand), typeof(Command), typeof(ListaDeProdutosControle));

        /// <summary>
        /// Declared as bool? so a null value can mean "not specified", which leaves
        /// containerListView at whatever visibility the XAML gives it.
        /// </summary>
        public static readonly BindableProperty ExibirFiltrosProperty = BindableProperty.Create(nameof(ExibirFiltros), typeof(bool?), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty MensagemListaVaziaProperty = BindableProperty.Create(nameof(MensagemListaVazia), typeof(string), typeof(ListaDeProdutosControle));

        /// <summary>
        /// No defaultValue is passed, so this and the other bool properties read as false until
        /// set, which lets the getters cast with (bool) without a null check.
        /// </summary>
        public static readonly BindableProperty ExibirMensagemListaVaziaProperty = BindableProperty.Create(nameof(ExibirMensagemListaVazia), typeof(bool), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty TítuloHeaderProperty = BindableProperty.Create(nameof(TítuloHeader), typeof(string), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty CatálogoSelecionadoProperty = BindableProperty.Create(nameof(CatálogoSelecionado), typeof(bool), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty CatálogoCommandProperty = BindableProperty.Create(nameof(CatálogoCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty FiltroColeçãoSelecionadoProperty = BindableProperty.Create(nameof(FiltroColeçãoSelecionado), typeof(bool), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty FiltroMaisFiltrosSelecionadoProperty = BindableProperty.Create(nameof(FiltroMaisFiltrosSelecionado), typeof(bool), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty AbrirPesquisaCommandProperty = BindableProperty.Create(nameof(AbrirPesquisaCommand), typeof(Command), typeof(ListaDeProdutosControle));

        public static readonly BindableProperty ExibirTítuloHeaderProperty = BindableProperty.Create(nameof(ExibirTítuloHeader), typeof(bool), typeof(ListaDeProdutosControle));

        /// <summary>
        /// Unlike the other properties, OnPropertyChanged below has no branch for this one, so a
        /// change only reaches XAML that binds to it directly.
        /// </summary>
        public static readonly BindableProperty ExibirDadosDoEstoqueProperty = BindableProperty.Create(nameof(ExibirDadosDoEstoque), typeof(bool), typeof(ListaDeProdutosControle));

        /// <summary>
        /// Builds the children first, then applies ExibirFiltros once, because a value set before
        /// the children exist never reaches containerListView through OnPropertyChanged.
        /// </summary>
        public ListaDeProdutosControle()
        {
            InitializeComponent();

            // With no default and no style, ExibirFiltros is normally still null here, so this
            // branch is skipped and the XAML visibility stands.
            if (ExibirFiltros.HasValue)
                containerListView.IsVisible = ExibirFiltros.GetValueOrDefault();
        }

        /// <summary>
        /// Every Command wrapper below follows the same pattern: read through GetValue with an "as"
        /// cast, so a missing value gives null instead of throwing.
        /// </summary>
        public Command FiltrarPorEstoqueCommand
        {
            get => GetValue(FiltrarPorEstoqueCommandProperty) as Command;
            set
            {
                // Command does not override Equals, so this compares references: assigning the
                // same Command instance again returns without touching the child.
                if (Equals(FiltrarPorEstoqueCommand, value))
                    return;

                SetValue(FiltrarPorEstoqueCommandProperty, value);
                // CallerMemberName passes "FiltrarPorEstoqueCommand", the same text nameof gave to
                // BindableProperty.Create, so the PropertyName comparisons in the override match
                // it.
                OnPropertyChanged();
            }
        }

        public Command FiltrarPorFamíliaCommand
        {
            get => GetValue(FiltrarPorFamíliaCommandProperty) as Command;
            set
            {
                if (Equals(FiltrarPorFamíliaCommand, value))
                    return;

                SetValue(FiltrarPorFamíliaCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Command FiltrarPorColeçãoCommand
        {
            get => GetValue(FiltrarPorColeçãoCommandProperty) as Command;
            set
            {
                if (Equals(FiltrarPorColeçãoCommand, value))
                    return;

                SetValue(FiltrarPorColeçãoCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Command FiltrarPorMaisFiltrosCommand
        {
            get => GetValue(FiltrarPorMaisFiltrosCommandProperty) as Command;
            set
            {
                if (Equals(FiltrarPorMaisFiltrosCommand, value))
                    return;

                SetValue(FiltrarPorMaisFiltrosCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Command OrdenarProdutosCommand
        {
            get => GetValue(OrdenarProdutosCommandProperty) as Command;
            set
            {
                if (Equals(OrdenarProdutosCommand, value))
                    return;

                SetValue(OrdenarProdutosCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Command ItemTappedCommand
        {
            get => GetValue(ItemTappedCommandProperty) as Command;
            set
            {
                if (Equals(ItemTappedCommand, value))
                    return;

                SetValue(ItemTappedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting null clears the stored value, but the override ignores null, so the list keeps
        /// its last visibility instead of reverting to the XAML value.
        /// </summary>
        public bool? ExibirFiltros
        {
            // The "as bool?" cast returns null for an unset value and the stored bool otherwise.
            get => GetValue(ExibirFiltrosProperty) as bool?;
            set
            {
                // Equals on two nullable bools is true for null with null and for equal values, so
                // for example false to false returns early.
                if (Equals(ExibirFiltros, value))
                    return;

                SetValue(ExibirFiltrosProperty, value);
                OnPropertyChanged();
            }
        }

        public string MensagemListaVazia
        {
            get => GetValue(MensagemListaVaziaProperty) as string;
            set
            {
                if (Equals(MensagemListaVazia, value))
                    return;

                SetValue(MensagemListaVaziaProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The bool wrappers compare with == instead of Equals, since the cast value cannot be
        /// null.
        /// </summary>
        public bool ExibirMensagemListaVazia
        {
            get => (bool)GetValue(ExibirMensagemListaVaziaProperty);
            set
            {
                if (ExibirMensagemListaVazia == value)
                    return;

                SetValue(ExibirMensagemListaVaziaProperty, value);
                OnPropertyChanged();
            }
        }

        public string TítuloHeader
        {
            get => GetValue(TítuloHeaderProperty) as string;
            set
            {
                if (Equals(TítuloHeader, value))
                    return;

                SetValue(TítuloHeaderProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Drives filtroCatálogo.Selecionado through the override; CatálogoCommand sets that
        /// child's command.
        /// </summary>
        public bool CatálogoSelecionado
        {
            get => (bool)GetValue(CatálogoSelecionadoProperty);
            set
            {
                if (CatálogoSelecionado == value)
                    return;

                SetValue(CatálogoSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public Command CatálogoCommand
        {
            get => GetValue(CatálogoCommandProperty) as Command;
            set
            {
                if (Equals(CatálogoCommand, value))
                    return;

                SetValue(CatálogoCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool FiltroColeçãoSelecionado
        {
            get => (bool)GetValue(FiltroColeçãoSelecionadoProperty);
            set
            {
                if (FiltroColeçãoSelecionado == value)
                    return;

                SetValue(FiltroColeçãoSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public bool FiltroMaisFiltrosSelecionado
        {
            get => (bool)GetValue(FiltroMaisFiltrosSelecionadoProperty);
            set
            {
                if (FiltroMaisFiltrosSelecionado == value)
                    return;

                SetValue(FiltroMaisFiltrosSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public Command AbrirPesquisaCommand
        {
            get => GetValue(AbrirPesquisaCommandProperty) as Command;
            set
            {
                if (Equals(AbrirPesquisaCommand, value))
                    return;

                SetValue(AbrirPesquisaCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ExibirTítuloHeader
        {
            get => (bool)GetValue(ExibirTítuloHeaderProperty);
            set
            {
                if (ExibirTítuloHeader == value)
                    return;

                SetValue(ExibirTítuloHeaderProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Same wrapper pattern as the other bool properties; read by the XAML, not by the code
        /// here.
        /// </summary>
        public bool ExibirDadosDoEstoque
        {
            get => (bool)GetValue(ExibirDadosDoEstoqueProperty);
            set
            {
                if (ExibirDadosDoEstoque == value)
                    return;

                SetValue(ExibirDadosDoEstoqueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs for each name passed to it, both from the wrappers and from BindableObject when a
        /// binding writes a value. Each branch checks one property name and copies the current
        /// value onto its child, so one call updates at most one child setting.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The base call comes first so bindings and listeners see the change before the
            // children are updated.
            base.OnPropertyChanged(propertyName);

            // The label's Text is assigned directly, so a null message clears the label.
            if (propertyName == MensagemListaVaziaProperty.PropertyName)
                mensagemListaVazia.Text = MensagemListaVazia;

            if (propertyName == ExibirFiltrosProperty.PropertyName)
            {
                // Only a non-null value changes visibility; for example ExibirFiltros = false
                // hides containerListView, and null leaves it as it was.
                if (ExibirFiltros.HasValue)
                    containerListView.IsVisible = ExibirFiltros.GetValueOrDefault();
            }

            if (propertyName == TítuloHeaderProperty.PropertyName)
                títuloHeader.Text = TítuloHeader;

            // Command branches forward only non-null values, so assigning null leaves the filter
            // child still holding the previous command.
            if (propertyName == FiltrarPorEstoqueCommandProperty.PropertyName && FiltrarPorEstoqueCommand != null)
                filtroEstoque.AlteraçãoSelecionadoCommand = FiltrarPorEstoqueCommand;

            if (propertyName == FiltrarPorFamíliaCommandProperty.PropertyName && FiltrarPorFamíliaCommand != null)
                filtroFamilia.AlteraçãoSelecionadoCommand = FiltrarPorFamíliaCommand;

            if (propertyName == FiltrarPorColeçãoCommandProperty.PropertyName && FiltrarPorColeçãoCommand != null)
                filtroColeção.AlteraçãoSelecionadoCommand = FiltrarPorColeçãoCommand;

            // The sort command goes to filtroOrdenacao through the same
            // AlteraçãoSelecionadoCommand property the filter children use.
            if (propertyName == OrdenarProdutosCommandProperty.PropertyName && OrdenarProdutosCommand != null)
                filtroOrdenacao.AlteraçãoSelecionadoCommand = OrdenarProdutosCommand;

            // Selection flags have no null guard because they are bools; false is forwarded and
            // deselects the child.
            if (propertyName == CatálogoSelecionadoProperty.PropertyName)
                filtroCatálogo.Selecionado = CatálogoSelecionado;

            // filtroColeção receives both a command, above, and its selection state here, which
            // come from two separate properties.
            if (propertyName == FiltroColeçãoSelecionadoProperty.PropertyName)
                filtroColeção.Selecionado = FiltroColeçãoSelecionado;

            if (propertyName == CatálogoCommandProperty.PropertyName && CatálogoCommand != null)
                filtroCatálogo.AlteraçãoSelecionadoCommand = CatálogoCommand;

            if (propertyName == FiltrarPorMaisFiltrosCommandProperty.PropertyName && FiltrarPorMaisFiltrosCommand != null)
                filtroMaisFiltros.AlteraçãoSelecionadoCommand = FiltrarPorMaisFiltrosCommand;

            // filtroMaisFiltros, like filtroColeção and filtroCatálogo, takes both a command and a
            // selection flag.
            if (propertyName == FiltroMaisFiltrosSelecionadoProperty.PropertyName)
                filtroMaisFiltros.Selecionado = FiltroMaisFiltrosSelecionado;

            // The search command goes onto the gesture gestoAbrirPesquisa, not onto a filter
            // child.
            if (propertyName == AbrirPesquisaCommandProperty.PropertyName && AbrirPesquisaCommand != null)
                gestoAbrirPesquisa.Command = AbrirPesquisaCommand;

            // The tap command is handed to itemTappedBehavior, so tapping a list item runs the
            // command the page supplied.
            if (propertyName == ItemTappedCommandProperty.PropertyName && ItemTappedCommand != null)
                itemTappedBehavior.Command = ItemTappedCommand;

            // Shows or hides the empty-list message separately from its text, so a page can set
            // the message once and toggle it as the list empties or fills.
            if (propertyName == ExibirMensagemListaVaziaProperty.PropertyName)
                mensagemListaVazia.IsVisible = ExibirMensagemListaVazia;

            // Header visibility and header text are separate properties, applied independently.
            if (propertyName == ExibirTítuloHeaderProperty.PropertyName)
                títuloHeader.IsVisible = ExibirTítuloHeader;
        }
    }
}
