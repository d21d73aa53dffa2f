/*
 * Code-behind for a purchase list page: tapping a header column sets the bound view model's sort
 * column and direction, and row-disappearing events go to a shared helper.
 */
using Essential.Controls;
using Prism.Ioc;
using Eldavo.RalveNix.Core.Models;
using Eldavo.RalveNix.Core.ViewModels;
using Eldavo.RalveNix.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ElementsFont = Eldavo.RalveNix.Core.FontAwesome.Elements;
using Eldavo.RalveNix.Core.Helpers;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaComprasPage : ContentPage
    {
        public ListaComprasPage()
        {
            InitializeComponent();
            App.ApplyTheme(this, true);
        }

        private void HeaderColumnView_ColumnTapped(object sender, ColumnTappedEventArgs e)
        {
            // Assumes the BindingContext is a ListaComprasViewModel; any other type throws
            // InvalidCastException.
            var vm = (ListaComprasViewModel)BindingContext;

            (string colPropName, SortDirection sortDirection, bool returnResult) retVal = e.Column switch
            {
                { Text: "Número" } => (nameof(CompraConsultora.NumeroNotaFiscal), default, true),
                { Text: "Compra" } => (nameof(CompraConsultora.DataDaCompra), default, true),
                { Text: "Itens" } => (nameof(CompraConsultora.TotalItems), default, true),
                { Text: "Valor" } => (nameof(CompraConsultora.ValorTotal), default, true),
                _ => default
            };

            // Header text with no match above yields the default tuple, so returnResult is false
            // and sorting stays unchanged.
            if (retVal.returnResult)
            {
                // Compared before the column name is overwritten below: a newly tapped column
                // starts Descendant, while re-tapping the current column sets
                // default(SortDirection).
                vm.SortDirection = vm.SortColumnPropertyName != retVal.colPropName ? SortDirection.Descendant : retVal.sortDirection;
                vm.SortColumnPropertyName = retVal.colPropName;
            }
        }

        private void ListCells_ItemDisappearing(object sender, ItemVisibilityEventArgs e) => SelectedRowAreaHelper.ListCells_ItemDisappearing(sender, e);
    }
}
