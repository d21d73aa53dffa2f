/*
 * Builds, in code, the list cell that shows one product of a custom catalog page: a grid with a
 * cached image, a panel of title, code and prices, and a remove icon. Every shown value is bound
 * to the cell's BindingContext, so one cell layout serves every product. The remove tap instead
 * binds to a command on the page's own BindingContext. Styles, fonts, converters and colors come
 * by key through ObterRecurso, which looks in page resources before application resources.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class CatalogoPersonalizadoPage : ContentPage
    {
        /// <summary>
        /// Each call builds a fresh, unshared view tree. Values are attached by binding only, so
        /// the cell shows data once a BindingContext is set on it.
        /// </summary>
        private ViewCell CriarCelulaDoProduto()
        {
            var celula = new ViewCell();

            var grade = new Grid
            {
                Margin = new Thickness(10, 5, 10, 0),
                ColumnSpacing = 0
            };
            // One auto-height row with three columns: a fixed 90 units for the image, star width
            // for the product data, and auto width for the remove icon.
            grade.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grade.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // The image keeps to a 90 by 90 box. If loading fails it shows the "placeholder" file.
            // Cached images are kept for one day, and DownsampleToViewSize decodes them at view
            // size rather than full size.
            var imagem = new CachedImage
            {
                WidthRequest = 90,
                HeightRequest = 90,
                ErrorPlaceholder = ImageSource.FromFile("placeholder"),
                CacheDuration = TimeSpan.FromDays(1),
                DownsampleToViewSize = true,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(imagem, 0);
            Grid.SetColumn(imagem, 0);
            // The image source is read from ImagemPrincipal on the bound item.
            imagem.SetBinding(CachedImage.SourceProperty, new Binding("ImagemPrincipal"));
            grade.Children.Add(imagem);

            var painelDados = new StackLayout
            {
                Margin = new Thickness(10, 0)
            };
            Grid.SetRow(painelDados, 0);
            Grid.SetColumn(painelDados, 1);

            var titulo = new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                AutomationId = "Título",
                FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label)),
                Style = (Style)ObterRecurso("TextoCatalogoPage")
            };
            // The title text is the item's TítuloCompleto, shown at the default named font size.
            titulo.SetBinding(Label.TextProperty, new Binding("TítuloCompleto"));
            painelDados.Children.Add(titulo);

            // This panel holds the code line and, below it, the price row. It sits inside
            // painelDados under the title.
            var painelDetalhes = new StackLayout
            {
                Margin = new Thickness(0, 8, 16, 16),
                Orientation = StackOrientation.Vertical,
                Spacing = 15,
                VerticalOptions = LayoutOptions.Center
            };

            var codigo = new Label
            {
                AutomationId = "Código",
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // stringFormat puts a prefix before the code, so a CódigoProduto of 123 shows as "Cód.
            // 123".
            codigo.SetBinding(Label.TextProperty, new Binding("CódigoProduto", stringFormat: "Cód. {0}"));
            painelDetalhes.Children.Add(codigo);

            var painelPrecos = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            var precoAnterior = new Label
            {
                AutomationId = "Preço Promocional ",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(precoAnterior, 2);
            Grid.SetColumn(precoAnterior, 0);
            // The old-price label shows only while ÉPromoção is true.
            precoAnterior.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
            var textoPrecoAnterior = new FormattedString();
            // Both spans are struck through, so the "De " prefix and the amount are crossed out
            // together.
            textoPrecoAnterior.Spans.Add(new Span
            {
                Text = "De ",
                TextDecorations = TextDecorations.Strikethrough
            });
            var valorPrecoAnterior = new Span
            {
                TextDecorations = TextDecorations.Strikethrough
            };
            // Preço goes through the DecimalParaMoedaConverter resource, the same converter the
            // other two price labels use.
            valorPrecoAnterior.SetBinding(Span.TextProperty, new Binding("Preço", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            textoPrecoAnterior.Spans.Add(valorPrecoAnterior);
            precoAnterior.FormattedText = textoPrecoAnterior;
            painelPrecos.Children.Add(precoAnterior);

            var precoPromocional = new Label
            {
                AutomationId = "Preço",
                FontAttributes = FontAttributes.Bold,
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.Red
            };
            Grid.SetRow(precoPromocional, 2);
            Grid.SetColumn(precoPromocional, 1);
            // This label binds to the same ÉPromoção flag as the old price, so the pair always
            // appears or hides together. The promotional amount shows in red after "Por ".
            precoPromocional.SetBinding(VisualElement.IsVisibleProperty, new Binding("ÉPromoção"));
            var textoPrecoPromocional = new FormattedString();
            textoPrecoPromocional.Spans.Add(new Span { Text = "Por " });
            var valorPrecoPromocional = new Span();
            valorPrecoPromocional.SetBinding(Span.TextProperty, new Binding("PreçoPromoção", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            textoPrecoPromocional.Spans.Add(valorPrecoPromocional);
            precoPromocional.FormattedText = textoPrecoPromocional;
            painelPrecos.Children.Add(precoPromocional);

            var preco = new Label
            {
                AutomationId = "Preço",
                FontFamily = (string)ObterRecurso("OpenSansBold"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(preco, 2);
            Grid.SetColumnSpan(preco, 2);
            // The plain price binds to NãoÉPromoção instead. The view model must keep the two
            // flags opposite: if both were true, all three price labels would show; if both were
            // false, none would.
            preco.SetBinding(VisualElement.IsVisibleProperty, new Binding("NãoÉPromoção"));
            preco.SetBinding(Label.TextProperty, new Binding("Preço", converter: (IValueConverter)ObterRecurso("DecimalParaMoedaConverter")));
            painelPrecos.Children.Add(preco);

            // The panels nest as painelPrecos in painelDetalhes in painelDados, and only
            // painelDados goes into the grid's middle column.
            painelDetalhes.Children.Add(painelPrecos);
            painelDados.Children.Add(painelDetalhes);
            grade.Children.Add(painelDados);

            var painelRemover = new StackLayout
            {
                Margin = new Thickness(0, 0, 0, 10),
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetRow(painelRemover, 0);
            Grid.SetColumn(painelRemover, 2);

            // A 42 by 42 label in the EldavoFontIcon font works as the remove button. The text is
            // a code point drawn as a glyph by that font.
            var iconeRemover = new Label
            {
                Margin = new Thickness(0, 10, 16, 0),
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 42,
                HeightRequest = 42,
                Text = "\uE824",
                TextColor = (Color)ObterRecurso("CorTextoEscuro"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var toqueRemover = new TapGestureRecognizer();
            // source: this makes the path resolve against the page, not the cell's item. The
            // command is therefore read from the page's BindingContext.
            toqueRemover.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoverProdutoDoCatálogoCommand", source: this));
            // The path "." passes the cell's whole bound item as the command parameter, so the
            // command receives the product to remove.
            toqueRemover.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            iconeRemover.GestureRecognizers.Add(toqueRemover);
            painelRemover.Children.Add(iconeRemover);
            grade.Children.Add(painelRemover);

            // The finished grid becomes the cell's content only after all its children are in
            // place.
            celula.View = grade;
            return celula;
        }

        /// <summary>
        /// Page Resources are checked first, and a miss falls through to the application
        /// dictionary. If neither has the key, the ResourceDictionary indexer throws
        /// KeyNotFoundException. The casts at each call site also throw if the stored value has a
        /// different type.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var recurso))
                return recurso;

            return Application.Current.Resources[chave];
        }
    }
}
