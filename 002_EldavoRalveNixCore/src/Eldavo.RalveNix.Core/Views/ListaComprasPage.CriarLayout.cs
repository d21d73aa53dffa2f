/*
 * Builds the shopping-list page's interface in code and binds every control by property name to
 * the page's binding context, so they show whatever view model the page is given. A period filter
 * (two date pickers and a search button), a busy indicator, a single-selection list that loads
 * more items as it scrolls, and a totals panel are stacked vertically. A toast view is layered
 * over that stack.
 */
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/ListaComprasPage.xaml")]
    public partial class ListaComprasPage : ContentPage
    {
        public ListaComprasPage()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the Content set at the end of CriarLayout
            // replaces any content the XAML loading assigned.
            CriarLayout();
        }

        private void CriarLayout()
        {
            listaComprasPage = this;
            this.SetBinding(TitleProperty, nameof(ListaComprasPageViewModel.Título));

            var dataInicio = new DatePicker();
            // TwoWay so a date the user picks is written back to the filter property, not only
            // displayed.
            dataInicio.SetBinding(DatePicker.DateProperty, nameof(ListaComprasPageViewModel.DataInicioPeríodoFiltro), BindingMode.TwoWay);

            var dataFim = new DatePicker();
            dataFim.SetBinding(DatePicker.DateProperty, nameof(ListaComprasPageViewModel.DataFimPeríodoFiltro), BindingMode.TwoWay);

            var pesquisar = new Button { Text = "Pesquisar" };
            pesquisar.SetBinding(Button.CommandProperty, nameof(ListaComprasPageViewModel.PesquisarRegistrosCommand));

            var filtroPeriodo = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { dataInicio, dataFim, pesquisar }
            };
            filtroPeriodo.SetBinding(IsVisibleProperty, nameof(ListaComprasPageViewModel.ApresentarFiltroPeríodo));

            listaCompras = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                RemainingItemsThreshold = 1
            };
            listaCompras.SetBinding(ItemsView.ItemsSourceProperty, nameof(ListaComprasPageViewModel.Compras));
            listaCompras.SetBinding(ItemsView.RemainingItemsThresholdReachedCommandProperty, nameof(ListaComprasPageViewModel.PaginacaoCommand));
            listaCompras.SetBinding(SelectableItemsView.SelectedItemProperty, nameof(ListaComprasPageViewModel.CompraSelecionada), BindingMode.TwoWay);
            listaCompras.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, nameof(ListaComprasPageViewModel.ItemSelectedCommand));
            // The parameter binds to the list itself rather than to the binding context, so
            // ItemSelectedCommand receives the item just selected.
            listaCompras.SetBinding(SelectableItemsView.SelectionChangedCommandParameterProperty,
                new Binding(nameof(SelectableItemsView.SelectedItem), source: listaCompras));

            var buscando = new ActivityIndicator();
            buscando.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ListaComprasPageViewModel.BuscandoCompras));

            TotalCompras = new Label();
            // The "C" format shows the value as currency in the current culture; for example, 12.5
            // under en-US becomes "$12.50".
            TotalCompras.SetBinding(Label.TextProperty, nameof(ListaComprasPageViewModel.ValorTotalCompras), stringFormat: "{0:C}");

            var totalReferencias = new Label();
            totalReferencias.SetBinding(Label.TextProperty, nameof(ListaComprasPageViewModel.TotalReferencias));

            var totalCompraConsultoras = new Label();
            totalCompraConsultoras.SetBinding(Label.TextProperty, nameof(ListaComprasPageViewModel.TotalCompraConsultoras));

            var totais = new StackLayout
            {
                Children = { TotalCompras, totalReferencias, totalCompraConsultoras }
            };
            totais.SetBinding(IsVisibleProperty, nameof(ListaComprasPageViewModel.VisualizarTotais));

            toastView = new ToastView();
            toastView.SetBinding(ToastView.TextoProperty, nameof(ListaComprasPageViewModel.TextoToast));
            toastView.SetBinding(ToastView.TextoBotãoProperty, nameof(ListaComprasPageViewModel.TextoBotãoToast));
            toastView.SetBinding(ToastView.CommandProperty, nameof(ListaComprasPageViewModel.ToastLinkPagamentoCommand));

            // Neither child sets a row or column, so both share the grid's single cell, and
            // toastView, added last, draws above the list and totals.
            Content = new Grid
            {
                Children =
                {
                    new StackLayout
                    {
                        Children = { filtroPeriodo, buscando, listaCompras, totais }
                    },
                    toastView
                }
            };
        }
    }
}
