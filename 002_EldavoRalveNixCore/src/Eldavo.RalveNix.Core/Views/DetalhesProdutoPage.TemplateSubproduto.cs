/*
 * Builds, in code, the view for one subproduct row of the product details page: a description on
 * the left and a quantity counter on the right. CriarTemplateSubproduto lays out the row and calls
 * CriarBotaoContador twice, once for each button around the quantity label. Each button binds its
 * command to the page's own BindingContext and passes the row's item as the parameter.
 * ObterRecurso supplies the font and style, looking first in the page resources and then in the
 * application resources.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetalhesProdutoPage : ContentPage
    {            
        /// <summary>
        /// Returns a one-row grid. Its bindings resolve against the row item's binding context.
        /// </summary>
        private View CriarTemplateSubproduto()
        {
            var grid = new Grid
            {
                Margin = new Thickness(10, 5, 10, 0),
                ColumnSpacing = 0
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The star column takes all the width the auto column leaves, so the counter stays
            // right-aligned at its natural size.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var descricao = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(descricao, 0);
            Grid.SetColumn(descricao, 0);

            var textoFormatado = new FormattedString();
            var tamanhoSpan = new Span();
            // With the format, a Tamanho of "M" and a stock of 12 give "Tamanho M - 12" once the
            // separator and stock spans follow.
            tamanhoSpan.SetBinding(Span.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho {0}"));
            textoFormatado.Spans.Add(tamanhoSpan);
            textoFormatado.Spans.Add(new Span { Text = " - " });
            var estoqueSpan = new Span();
            estoqueSpan.SetBinding(Span.TextProperty, new Binding("Estoque.QuantidadePeçasEstoque"));
            textoFormatado.Spans.Add(estoqueSpan);

            descricao.Children.Add(new Label { FormattedText = textoFormatado });
            grid.Children.Add(descricao);

            var contador = new StackLayout
            {
                Margin = new Thickness(0, 0, 4, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = -3,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(contador, 0);
            Grid.SetColumn(contador, 1);

            // This button's trigger disables its label while Carrinho.Quantidade matches "0".
            contador.Children.Add(CriarBotaoContador(
                "BindingContext.DiminuirProdutoDoCarrinhoCommand",
                "\uE818",
                "Carrinho.Quantidade",
                "0"));

            var quantidade = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center
            };
            quantidade.SetBinding(Label.TextProperty, new Binding("Carrinho.Quantidade"));
            contador.Children.Add(quantidade);

            // This button's trigger disables its label while PermiteAdicionarItensCarrinho matches
            // "false".
            contador.Children.Add(CriarBotaoContador(
                "BindingContext.AumentarProdutoDoCarrinhoCommand",
                "\uE816",
                "PermiteAdicionarItensCarrinho",
                "false"));

            grid.Children.Add(contador);
            return grid;
        }

        private View CriarBotaoContador(string caminhoComando, string icone, string caminhoDesabilitar, string valorDesabilitar)
        {
            var botao = new Xamarin.Forms.PancakeView.PancakeView
            {
                Padding = new Thickness(12, 2, 12, 2)
            };

            var toque = new TapGestureRecognizer();
            // The source is the page, so the path reads the command from the page's
            // BindingContext, not from the row item.
            toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(caminhoComando, source: this));
            // The "." path passes the row's own binding context, which is the subproduct, as the
            // command parameter.
            toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            botao.GestureRecognizers.Add(toque);

            var rotulo = new Label
            {
                FontFamily = ObterRecurso<string>("EldavoFontIcon"),
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = ObterRecurso<Style>("botãoContadorStyle"),
                Text = icone,
                VerticalOptions = LayoutOptions.Center
            };

            // IsEnabled is set to false only on the label, and only while the bound value equals
            // valorDesabilitar.
            var gatilho = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(caminhoDesabilitar),
                Value = valorDesabilitar
            };
            gatilho.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            rotulo.Triggers.Add(gatilho);

            botao.Content = rotulo;
            return botao;
        }

        /// <summary>
        /// Page resources take precedence. A missing key in the application dictionary throws, and
        /// so does a value of another type when it is cast.
        /// </summary>
        private T ObterRecurso<T>(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return (T)valor;
            return (T)Application.Current.Resources[chave];
        }
    }
}
