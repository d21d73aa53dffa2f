/*
 * Builds a row template for one received payment: each time it is used, it makes six labels bound
 * by property name to a RecebidoViewModel and stacks them, drawing values from the layout's
 * binding context.
 */
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [XamlFilePath("Views/ContasRecebidasPage.xaml")]
    public partial class ContasRecebidasPage : ContentPage
    {
        private static DataTemplate CriarTemplateRecebido()
        {
            // The lambda runs once per created view, so every item gets its own labels instead of
            // sharing one set.
            return new DataTemplate(() =>
            {
                var nomeCliente = new Label();
                // nameof tracks renames at compile time, but the path still resolves at run time
                // against the inherited binding context.
                nomeCliente.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.NomeCliente));

                var formaDePagamento = new Label();
                formaDePagamento.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.FormaDePagamento));

                var numeroParcela = new Label();
                numeroParcela.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.NúmeroParcela));

                var totalParcelas = new Label();
                totalParcelas.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.TotalParcelas));

                var valorTotalRecebido = new Label();
                // OneWay is already Label.TextProperty's default mode, so this binds like its
                // siblings.
                valorTotalRecebido.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.ValorTotalRecebido), BindingMode.OneWay);

                var dataRecebido = new Label();
                dataRecebido.SetBinding(Label.TextProperty, nameof(RecebidoViewModel.DataRecebido));

                // Child order is the on-screen order, top to bottom, since StackLayout defaults to
                // vertical.
                return new StackLayout
                {
                    Children =
                    {
                        nomeCliente,
                        formaDePagamento,
                        numeroParcela,
                        totalParcelas,
                        valorTotalRecebido,
                        dataRecebido
                    }
                };
            });
        }
    }
}
