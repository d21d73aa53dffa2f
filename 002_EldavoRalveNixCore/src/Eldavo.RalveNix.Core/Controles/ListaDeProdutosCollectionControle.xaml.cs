/*
 * A product-list view that takes its filter commands, selection flags, texts and layout settings
 * as bindable properties and pushes each value onto the named child controls from its XAML. Each
 * setter skips unchanged values, stores the new one with SetValue and raises OnPropertyChanged
 * under its own name. The OnPropertyChanged override matches that name against each bindable
 * property and copies the current value to its target. Filter chips get commands and selected
 * flags, labels get text and visibility, and the product collection gets its threshold and grid
 * layout. The selection and threshold commands are handed to the objects that run them.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaDeProdutosCollectionControle : ContentView
    {
        #region [Dependency Properties]

        /// <summary>
        /// FILTRO STATUS
        /// </summary>
        public Command FiltrarPorStatusCommand
        {
            // The as cast makes the getter return null when nothing is stored or the value is not
            // a Command; every Command property below reads the same way.
            get { return GetValue(FiltrarPorStatusCommandProperty) as Command; }
            set
            {
                // Equal values return early, so an unchanged assignment raises no notification.
                // CallerMemberName fills in this property's name for OnPropertyChanged(), and the
                // override below then forwards the command to filtroStatus.
                if (Object.Equals(FiltrarPorStatusCommand, value)) return;
                SetValue(FiltrarPorStatusCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO ESTOQUE
        /// </summary>
        public Command FiltrarPorEstoqueCommand
        {
            get { return GetValue(FiltrarPorEstoqueCommandProperty) as Command; }
            set
            {
                if (Object.Equals(FiltrarPorEstoqueCommand, value)) return;
                SetValue(FiltrarPorEstoqueCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO TODOS
        /// </summary>
        public Command FiltrarPorTodosCommand
        {
            get { return GetValue(FiltrarPorTodosCommandProperty) as Command; }
            set
            {
                if (Object.Equals(FiltrarPorTodosCommand, value)) return;
                SetValue(FiltrarPorTodosCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO FAMILIA
        /// </summary>
        public Command FiltrarPorFamíliaCommand
        {
            get { return GetValue(FiltrarPorFamíliaCommandProperty) as Command; }
            set
            {
                if (Object.Equals(FiltrarPorFamíliaCommand, value)) return;
                SetValue(FiltrarPorFamíliaCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO COLEÇÕES
        /// </summary>
        public Command FiltrarPorColeçãoCommand
        {
            get { return GetValue(FiltrarPorColeçãoCommandProperty) as Command; }
            set
            {
                if (Object.Equals(FiltrarPorColeçãoCommand, value)) return;
                SetValue(FiltrarPorColeçãoCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO MAIS FILTROS
        /// </summary>
        public Command FiltrarPorMaisFiltrosCommand
        {
            get { return GetValue(FiltrarPorMaisFiltrosCommandProperty) as Command; }
            set
            {
                if (Object.Equals(FiltrarPorMaisFiltrosCommand, value)) return;
                SetValue(FiltrarPorMaisFiltrosCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// FILTRO ORDENAR PRODUTOS
        /// </summary>
        public Command OrdenarProdutosCommand
        {
            get { return GetValue(OrdenarProdutosCommandProperty) as Command; }
            set
            {
                if (Object.Equals(OrdenarProdutosCommand, value)) return;
                SetValue(OrdenarProdutosCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable so that null can mean "not set" apart from an explicit false; only a non-null
        /// value changes containerListView's visibility.
        /// </summary>
        public bool? ExibirFiltros
        {
            get { return (bool?)GetValue(ExibirFiltrosProperty); }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the bool
                // values.
                if (Nullable.Equals(ExibirFiltros, value)) return;
                SetValue(ExibirFiltrosProperty, value);
                OnPropertyChanged();
            }
        }

        public ListaDeProdutosCollectionControle()
        {
            // InitializeComponent must run first, because it creates containerListView and every
            // other named child this class writes to.
            InitializeComponent();

            // At construction the property holds only its initial value, since bindings from a
            // parent are applied later. A null keeps the visibility set in the XAML, and later
            // values arrive through OnPropertyChanged.
            if (ExibirFiltros != null)
            {
                containerListView.IsVisible = (bool)ExibirFiltros;
            }
        }


        public string MensagemListaVazia
        {
            get { return GetValue(MensagemListaVaziaProperty) as string; }
            set
            {
                // Ordinal comparison, so any character difference, including case, counts as a
                // change; two nulls are equal and return early.
                if (string.Equals(MensagemListaVazia, value, StringComparison.Ordinal)) return;
                SetValue(MensagemListaVaziaProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ExibirMensagemListaVazia
        {
            // A direct unboxing cast, so the stored value must be a bool; a null would throw here.
            // The same holds for the other bool and int getters.
            get { return (bool)GetValue(ExibirMensagemListaVaziaProperty); }
            set
            {
                if (ExibirMensagemListaVazia == value) return;
                SetValue(ExibirMensagemListaVaziaProperty, value);
                OnPropertyChanged();
            }
        }

        public string TítuloHeader
        {
            get { return GetValue(TítuloHeaderProperty) as string; }
            set
            {
                if (string.Equals(TítuloHeader, value, StringComparison.Ordinal)) return;
                SetValue(TítuloHeaderProperty, value);
                OnPropertyChanged();
            }
        }

        public bool CatálogoSelecionado
        {
            get { return (bool)GetValue(CatálogoSelecionadoProperty); }
            set
            {
                if (CatálogoSelecionado == value) return;
                SetValue(CatálogoSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public Command CatálogoCommand
        {
            get { return GetValue(CatálogoCommandProperty) as Command; }
            set
            {
                if (Object.Equals(CatálogoCommand, value)) return;
                SetValue(CatálogoCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool FiltroColeçãoSelecionado
        {
            get { return (bool)GetValue(FiltroColeçãoSelecionadoProperty); }
            set
            {
                if (FiltroColeçãoSelecionado == value) return;
                SetValue(FiltroColeçãoSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public bool FiltroMaisFiltrosSelecionado
        {
            get { return (bool)GetValue(FiltroMaisFiltrosSelecionadoProperty); }
            set
            {
                if (FiltroMaisFiltrosSelecionado == value) return;
                SetValue(FiltroMaisFiltrosSelecionadoProperty, value);
                OnPropertyChanged();
            }
        }

        public Command AbrirPesquisaCommand
        {
            get { return GetValue(AbrirPesquisaCommandProperty) as Command; }
            set
            {
                if (Object.Equals(AbrirPesquisaCommand, value)) return;
                SetValue(AbrirPesquisaCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ExibirTítuloHeader
        {
            get { return (bool)GetValue(ExibirTítuloHeaderProperty); }
            set
            {
                if (ExibirTítuloHeader == value) return;
                SetValue(ExibirTítuloHeaderProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ExibirDadosDoEstoque
        {
            get { return (bool)GetValue(ExibirDadosDoEstoqueProperty); }
            set
            {
                if (ExibirDadosDoEstoque == value) return;
                SetValue(ExibirDadosDoEstoqueProperty, value);
                OnPropertyChanged();
            }
        }
                

        /// <summary>
        /// Runs for the setters above and for any bindable-property change the framework reports,
        /// including values set through data binding. Each block checks the name and copies the
        /// current value onto the child that shows it, which keeps the children in step with this
        /// view.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The base call comes first so the PropertyChanged event still fires for anything
            // bound to this view.
            base.OnPropertyChanged(propertyName);

            if (propertyName == MensagemListaVaziaProperty.PropertyName)
            {
                mensagemListaVazia.Text = MensagemListaVazia;
            }

            if (propertyName == ExibirFiltrosProperty.PropertyName)
            {
                if (ExibirFiltros != null)
                {
                    containerListView.IsVisible = (bool)ExibirFiltros;
                }
            }

            if (propertyName == TítuloHeaderProperty.PropertyName)
            {
                títuloHeader.Text = TítuloHeader;
            }

            // Command blocks run only for non-null commands, so setting a command back to null
            // leaves the chip holding the last command it received.
            if (propertyName == FiltrarPorEstoqueCommandProperty.PropertyName && FiltrarPorEstoqueCommand != null)
            {
                filtroEstoque.AlteraçãoSelecionadoCommand = FiltrarPorEstoqueCommand;
            }

            if (propertyName == FiltrarPorTodosCommandProperty.PropertyName && FiltrarPorTodosCommand != null)
            {
                filtroTodos.AlteraçãoSelecionadoCommand = FiltrarPorTodosCommand;
            }

            if (propertyName == FiltrarPorStatusCommandProperty.PropertyName && FiltrarPorStatusCommand != null)
            {
                filtroStatus.AlteraçãoSelecionadoCommand = FiltrarPorStatusCommand;
            }

            if (propertyName == FiltrarPorFamíliaCommandProperty.PropertyName && FiltrarPorFamíliaCommand != null)
            {
                filtroFamilia.AlteraçãoSelecionadoCommand = FiltrarPorFamíliaCommand;
            }

            if (propertyName == FiltrarPorColeçãoCommandProperty.PropertyName && FiltrarPorColeçãoCommand != null)
            {
                filtroColeção.AlteraçãoSelecionadoCommand = FiltrarPorColeçãoCommand;
            }

            if (propertyName == OrdenarProdutosCommandProperty.PropertyName && OrdenarProdutosCommand != null)
            {
                filtroOrdenacao.AlteraçãoSelecionadoCommand = OrdenarProdutosCommand;
            }

            // Selected flags are forwarded even when false, so the parent can both mark and unmark
            // the catalogue, collection and more-filters chips.
            if (propertyName == CatálogoSelecionadoProperty.PropertyName)
            {
                filtroCatálogo.Selecionado = CatálogoSelecionado;
            }

            if (propertyName == FiltroColeçãoSelecionadoProperty.PropertyName)
            {
                filtroColeção.Selecionado = FiltroColeçãoSelecionado;
            }

            // The catalogue chip gets its command here and its selected flag in the block above;
            // the two properties are independent and can arrive in any order.
            if (propertyName == CatálogoCommandProperty.PropertyName && CatálogoCommand != null)
            {
                filtroCatálogo.AlteraçãoSelecionadoCommand = CatálogoCommand;
            }


            if (propertyName == FiltrarPorMaisFiltrosCommandProperty.PropertyName && FiltrarPorMaisFiltrosCommand != null)
            {
                filtroMaisFiltros.AlteraçãoSelecionadoCommand = FiltrarPorMaisFiltrosCommand;
            }

            if (propertyName == FiltroMaisFiltrosSelecionadoProperty.PropertyName)
            {
                filtroMaisFiltros.Selecionado = FiltroMaisFiltrosSelecionado;
            }

            if (propertyName == AbrirPesquisaCommandProperty.PropertyName && AbrirPesquisaCommand != null)
            {
                gestoAbrirPesquisa.Command = AbrirPesquisaCommand;
            }

            // The empty-list message takes its text and its visibility from two separate
            // properties, so a parent must set both for the message to appear with content.
            if (propertyName == ExibirMensagemListaVaziaProperty.PropertyName)
            {
                mensagemListaVazia.IsVisible = ExibirMensagemListaVazia;
            }

            if (propertyName == ExibirTítuloHeaderProperty.PropertyName)
            {
                títuloHeader.IsVisible = ExibirTítuloHeader;
            }
            
            // The selection and threshold commands go to the named SelectionItemBehavior and
            // RemainingItemsThresholdReachedBehavior objects, not to ProdutosCollection itself.
            if (propertyName == SelectionChangedCommandProperty.PropertyName && SelectionChangedCommand != null)
            {
                SelectionItemBehavior.Command = SelectionChangedCommand;
            }

            // Zero is skipped, so this property can never set the threshold to 0. For example,
            // ItensRestantesScroll = 5 sets RemainingItemsThreshold to 5. The threshold-reached
            // event then fires once scrolling comes within 5 items of the end.
            if (propertyName == ItensRestantesScrollProperty.PropertyName && ItensRestantesScroll != 0)
            {
                ProdutosCollection.RemainingItemsThreshold = ItensRestantesScroll;
            }

            if (propertyName == RemainingItemsThresholdReachedCommandProperty.PropertyName && RemainingItemsThresholdReachedCommand != null)
            {
                RemainingItemsThresholdReachedBehavior.Command = RemainingItemsThresholdReachedCommand;
            }

            // Sets both the collection's own ColunasLayout and a new vertical GridItemsLayout. For
            // example, ColunasLayout = 3 yields a three-column grid that scrolls vertically. A
            // fresh layout object replaces the old one on every change.
            if (propertyName == ColunasLayoutProperty.PropertyName)
            {
                ProdutosCollection.ColunasLayout = ColunasLayout;                
                ProdutosCollection.ItemsLayout = new Xamarin.Forms.GridItemsLayout(ColunasLayout, ItemsLayoutOrientation.Vertical);
            }
        }

        public Command SelectionChangedCommand
        {
            get { return GetValue(SelectionChangedCommandProperty) as Command; }
            set
            {
                if (Object.Equals(SelectionChangedCommand, value)) return;
                SetValue(SelectionChangedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public Command RemainingItemsThresholdReachedCommand
        {
            get { return GetValue(RemainingItemsThresholdReachedCommandProperty) as Command; }
            set
            {
                if (Object.Equals(RemainingItemsThresholdReachedCommand, value)) return;
                SetValue(RemainingItemsThresholdReachedCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public int ItensRestantesScroll
        {
            get { return (int)GetValue(ItensRestantesScrollProperty); }
            set
            {
                if (ItensRestantesScroll == value) return;
                SetValue(ItensRestantesScrollProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The column count for the product grid; each new value rebuilds
        /// ProdutosCollection.ItemsLayout in OnPropertyChanged.
        /// </summary>
        public int ColunasLayout
        {
            get { return (int)GetValue(ColunasLayoutProperty); }
            set
            {
                if (ColunasLayout == value) return;
                SetValue(ColunasLayoutProperty, value);
                OnPropertyChanged();
            }
        }




        #endregion

    }
}
