/*
 * Builds in code the visual row shown for each receivable on the accounts-receivable page, plus a
 * helper that resolves resource keys for it. LoadDataTemplate returns a StackLayout whose bindings
 * resolve against the item it is bound to, while tapping the row forwards that item to a command
 * on the page's own binding context. Every color, font and converter is fetched through Recurso
 * while the row is being built, so each key used here must exist in the page or application
 * resources by then.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ContasAReceberPage : ContentPage
    {
        /// <summary>
        /// Checks the page dictionary before the application one, so a page-level key hides an
        /// application-level key of the same name; a key found in neither throws
        /// KeyNotFoundException during row construction instead of yielding null.
        /// </summary>
        private object Recurso(string chave)
        {
            object valor;

            if (Resources != null && Resources.TryGetValue(chave, out valor))
                return valor;

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chave, out valor))
                return valor;

            throw new KeyNotFoundException($"Recurso '{chave}' não encontrado.");
        }

        private object LoadDataTemplate()
        {
            var stackLayout = new StackLayout();

            var toque = new TapGestureRecognizer();
            // The row's BindingContext is the list item, so the command is reached through the
            // page itself (source: this) and the path through its BindingContext.
            toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NavegarParaDadosRecebimentoCommand", source: this));
            // The path "." passes the whole bound item as the command parameter.
            toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            stackLayout.GestureRecognizers.Add(toque);

            // Column 0 stretches and holds name and installment info; column 1 sizes to its
            // content and holds amount and date.
            var grid = new Grid { Padding = new Thickness(16, 10, 16, 0) };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var Nome = new Label { FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)) };
            Nome.SetBinding(Label.TextProperty, new Binding("NomeCliente"));
            grid.Children.Add(Nome, 0, 0);

            var Parcela = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };

            var FormaPagamento = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = (Color)Recurso("CorTextoClaro"),
                HorizontalOptions = LayoutOptions.Start
            };

            var spanForma = new Span();
            spanForma.SetBinding(Span.TextProperty, new Binding("FormaDePagamento", converter: (IValueConverter)Recurso("enumParaStringConverter")));
            var spanNumero = new Span();
            spanNumero.SetBinding(Span.TextProperty, new Binding("NúmeroRecebível"));
            var spanTotal = new Span();
            spanTotal.SetBinding(Span.TextProperty, new Binding("TotalParcelas"));

            // Yields text such as "<converted payment form> 2/5" when NúmeroRecebível is 2 and
            // TotalParcelas is 5; the literal spans supply the space and slash.
            FormaPagamento.FormattedText = new FormattedString
            {
                Spans =
                {
                    spanForma,
                    new Span { Text = " " },
                    spanNumero,
                    new Span { Text = "/" },
                    spanTotal
                }
            };

            // While PossuiPagamentoParcial is true, the label is fixed at 80 units wide, leaving
            // room for the badge beside it; otherwise the width request reverts to its default.
            FormaPagamento.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("PossuiPagamentoParcial"),
                Value = true,
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 80d }
                }
            });
            Parcela.Children.Add(FormaPagamento);

            // The "Pago Parcialmente" badge starts hidden and is shown only by the trigger below
            // when PossuiPagamentoParcial is true.
            var Etiqueta = new PancakeView
            {
                Padding = new Thickness(6, 2),
                BackgroundColor = (Color)Recurso("CorDetalhe"),
                CornerRadius = new CornerRadius(9),
                IsVisible = false,
                VerticalOptions = LayoutOptions.Center
            };
            Etiqueta.Triggers.Add(new DataTrigger(typeof(PancakeView))
            {
                Binding = new Binding("PossuiPagamentoParcial"),
                Value = true,
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            Etiqueta.Content = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Text = "Pago Parcialmente",
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Parcela.Children.Add(Etiqueta);

            grid.Children.Add(Parcela, 0, 1);

            var Valor = new Label
            {
                FontFamily = (string)Recurso("OpenSansSemiBold"),
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The amount is turned into currency text by the converter registered under this key.
            Valor.SetBinding(Label.TextProperty, new Binding("ValorRecebível", converter: (IValueConverter)Recurso("decimalParaMoedaConverter")));
            grid.Children.Add(Valor, 1, 0);

            var DataRecebimento = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            DataRecebimento.SetBinding(Label.TextProperty, new Binding("DataRecebimento", stringFormat: "{0:dd/MM/yyyy}"));
            // This dark color is the baseline; the trigger below replaces it while the converter
            // reports the date as past due and restores it when it does not.
            DataRecebimento.TextColor = (Color)Recurso("CorTextoEscuro");
            DataRecebimento.Triggers.Add(new DataTrigger(typeof(Label))
            {
                Binding = new Binding("DataRecebimento", converter: (IValueConverter)Recurso("dataVencidaParaBooleanConverter")),
                Value = true,
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = Recurso("CorSecundaria") }
                }
            });
            grid.Children.Add(DataRecebimento, 1, 1);

            stackLayout.Children.Add(grid);
            // A thin translucent black line under the grid separates consecutive rows.
            stackLayout.Children.Add(new BoxView
            {
                Margin = new Thickness(0, 5, 0, 0),
                HeightRequest = 0.5,
                BackgroundColor = new Color(0, 0, 0, 0.11764705926179886)
            });

            // Declared as object, but the value is the row's root StackLayout, with tap handling,
            // grid and separator attached.
            return stackLayout;
        }
    }
}
