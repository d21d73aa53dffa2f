/*
 * Builds in code the visual tree for one product row of MinhaMaletaPage. The row has a product
 * image on the left and, on the right, the title, the code, the regular or promotional price, a
 * quantity counter with decrease and increase buttons, the line total, and the size and colour,
 * with a one-unit separator below. Every binding path is relative to the row item's
 * BindingContext, except the counter commands, which bind to the element named "page". Styles,
 * fonts, colours and the price converter come from FindResource, and the command source comes from
 * FindByName; both walk parentValues, so it must be assigned before LoadDataTemplate runs.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{

    public partial class MinhaMaletaPage : ContentPage
    {
        private sealed partial class ProdutoDaMaletaTemplate
        {
            /// <summary>
            /// Ancestor objects searched in array order by FindResource and FindByName. If it is
            /// null, either lookup throws a NullReferenceException from its foreach.
            /// </summary>
            internal object[] parentValues;
            internal MinhaMaletaPage root;

            /// <summary>
            /// Assembles the row from the inside out, so each container is filled before it is
            /// added to its parent, and returns the outer StackLayout. Any missing resource key
            /// stops construction with a KeyNotFoundException.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // This local shadows the root field; every reference below is to the new
                // StackLayout.
                var root = new StackLayout();
                // Gives each generated row its own name scope, separate from the page's scope.
                Xamarin.Forms.Internals.NameScope.SetNameScope(root, new Xamarin.Forms.Internals.NameScope());

                // Computed once and reused as the font size of every caption-sized label in the
                // row.
                double captionSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
                // Looked up once and shared by the regular, struck-through and promotional price
                // bindings.
                var priceConverter = (IValueConverter)FindResource("decimalParaMoedaConverter");

                var itemGrid = new Grid { Margin = new Thickness(0, 0, 0, 0), ColumnSpacing = 0 };
                itemGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star weights 0.8 and 2 split the width in the ratio 0.8:2.8. On a 280-unit
                // row, the image column gets 80 units and the details column gets 200.
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
                itemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                var image = new CachedImage
                {
                    WidthRequest = 100,
                    HeightRequest = 100,
                    ErrorPlaceholder = ImageSource.FromFile("placeholder"),
                    CacheDuration = TimeSpan.FromDays(1),
                    Aspect = Aspect.AspectFit,
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center
                };
                image.SetBinding(CachedImage.SourceProperty, "Produto.ImagemPrincipal");
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, 0);
                itemGrid.Children.Add(image);

                var details = new StackLayout { Margin = new Thickness(10, 0, 10, 0) };
                Grid.SetRow(details, 0);
                Grid.SetColumn(details, 1);

                var detailsGrid = new Grid();
                // The title row is fixed at 30 units. The three star rows below it share the
                // remaining height equally.
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // Every child added to this grid spans both columns, so the 1:1.2 split only sets
                // the column boundaries.
                detailsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.2, GridUnitType.Star) });

                var title = new Label
                {
                    AutomationId = "Título",
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = captionSize,
                    Style = (Style)FindResource("TextoCatalogoPage")
                };
                // Every child added to this grid spans both columns, so the 1:1.2 split only sets
                // the column boundaries.
                title.SetBinding(Label.TextProperty, "Produto.TítuloCompleto");
                Grid.SetRow(title, 0);
                Grid.SetColumn(title, 0);
                Grid.SetColumnSpan(title, 2);
                detailsGrid.Children.Add(title);

                var code = new Label
                {
                    AutomationId = "Código",
                    FontSize = captionSize,
                    Padding = new Thickness(0, 5, 0, 0),
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Binds directly to CódigoCompletoProduto on the row item, not under Produto.
                code.SetBinding(Label.TextProperty, new Binding("CódigoCompletoProduto", stringFormat: "{0}"));
                Grid.SetRow(code, 1);
                Grid.SetColumn(code, 0);
                Grid.SetColumnSpan(code, 2);
                detailsGrid.Children.Add(code);

                var prices = new StackLayout { Orientation = StackOrientation.Horizontal };
                // This shares row 1 with the code label. The code label is start-aligned, while
                // the price labels push toward the end.
                Grid.SetRow(prices, 1);
                // No column is set, so the panel uses the default column 0 and spans across both
                // columns.
                Grid.SetColumnSpan(prices, 2);

                var price = new Label
                {
                    AutomationId = "Preço",
                    FontSize = captionSize,
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // NãoÉPromoção shows this plain price, while ÉPromoção shows the pair below.
                // Together the two flags decide which pricing layout is visible.
                price.SetBinding(VisualElement.IsVisibleProperty, "Produto.NãoÉPromoção");
                price.SetBinding(Label.TextProperty, new Binding("Produto.Preço", converter: priceConverter));
                prices.Children.Add(price);

                var originalPrice = new Label
                {
                    AutomationId = "PreçoPromocional",
                    FontSize = captionSize,
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.End,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                originalPrice.SetBinding(VisualElement.IsVisibleProperty, "Produto.ÉPromoção");
                var originalPriceText = new FormattedString();
                // Both spans are struck through, so the whole "De <Preço>" text appears crossed
                // out.
                originalPriceText.Spans.Add(new Span { Text = "De ", TextDecorations = TextDecorations.Strikethrough });
                var originalPriceValue = new Span { TextDecorations = TextDecorations.Strikethrough };
                // Binds the same Preço value as the plain label, formatted by the same converter.
                originalPriceValue.SetBinding(Span.TextProperty, new Binding("Produto.Preço", converter: priceConverter));
                originalPriceText.Spans.Add(originalPriceValue);
                originalPrice.FormattedText = originalPriceText;
                prices.Children.Add(originalPrice);

                var promotionalPrice = new Label
                {
                    Padding = new Thickness(10, 0, 0, 0),
                    AutomationId = "PreçoPromocional",
                    FontSize = captionSize,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.End,
                    TextColor = Color.Red
                };
                // When ÉPromoção is true, the row reads "De <Preço>" struck through, followed by
                // "Por <PreçoPromoção>" in red.
                promotionalPrice.SetBinding(VisualElement.IsVisibleProperty, "Produto.ÉPromoção");
                var promotionalPriceText = new FormattedString();
                promotionalPriceText.Spans.Add(new Span { Text = "Por " });
                var promotionalPriceValue = new Span();
                promotionalPriceValue.SetBinding(Span.TextProperty, new Binding("Produto.PreçoPromoção", converter: priceConverter));
                promotionalPriceText.Spans.Add(promotionalPriceValue);
                promotionalPrice.FormattedText = promotionalPriceText;
                prices.Children.Add(promotionalPrice);

                detailsGrid.Children.Add(prices);

                var quantityRow = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(quantityRow, 2);
                Grid.SetColumnSpan(quantityRow, 2);

                var quantityGrid = new Grid { ColumnSpacing = 0 };
                quantityGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The caption takes the star column, and the counter sits in the auto-sized column
                // at the right.
                quantityGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var quantityCaption = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(quantityCaption, 0);
                Grid.SetColumn(quantityCaption, 0);
                var quantityCaptionLabel = new Label
                {
                    FontFamily = (string)FindResource("OpenSansBold"),
                    FontSize = captionSize,
                    FontAttributes = FontAttributes.Bold,
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = "Qtde:"
                };
                quantityCaption.Children.Add(quantityCaptionLabel);
                quantityGrid.Children.Add(quantityCaption);

                var counter = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0),
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(counter, 0);
                Grid.SetColumn(counter, 1);

                // Fires when the bound Quantidade matches "0". It then sets IsEnabled to false on
                // the decrease button's icon label.
                var noQuantityTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Quantidade"),
                    Value = "0"
                };
                noQuantityTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
                // Only the decrease button receives a trigger; the increase button below passes
                // null.
                counter.Children.Add(CreateCounterButton("BindingContext.DiminuirProdutoMaMaletaCommand", "\uE818", noQuantityTrigger));

                var quantity = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                // Placed between the two buttons, so the count sits between decrease and increase.
                quantity.SetBinding(Label.TextProperty, "Quantidade");
                counter.Children.Add(quantity);

                counter.Children.Add(CreateCounterButton("BindingContext.AumentarProdutoNaMaletaCommand", "\uE816", null));

                quantityGrid.Children.Add(counter);
                quantityRow.Children.Add(quantityGrid);

                var total = new Label
                {
                    FontFamily = (string)FindResource("OpenSansBold"),
                    FontSize = captionSize,
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    Padding = new Thickness(0),
                    FontAttributes = FontAttributes.Bold,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                // The C format specifier renders ValorTotal as currency in the current culture.
                total.SetBinding(Label.TextProperty, new Binding("ValorTotal", stringFormat: "{0:C}"));
                quantityRow.Children.Add(total);

                detailsGrid.Children.Add(quantityRow);

                var sizeAndColor = new StackLayout { Orientation = StackOrientation.Horizontal };
                Grid.SetRow(sizeAndColor, 3);
                Grid.SetColumnSpan(sizeAndColor, 2);

                var size = new Label
                {
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    FontSize = captionSize,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.Start
                };
                // The placeholder {00} refers to argument index 0. A Tamanho of "P" therefore
                // displays "Tamanho: P".
                size.SetBinding(Label.TextProperty, new Binding("Tamanho", stringFormat: "Tamanho: {00}"));
                // When Tamanho is "00", the setter replaces the bound text with "Tamanho Único"
                // for as long as the condition holds.
                var oneSizeTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("Tamanho"),
                    Value = "00"
                };
                oneSizeTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = "Tamanho Único" });
                size.Triggers.Add(oneSizeTrigger);
                sizeAndColor.Children.Add(size);

                var color = new Label
                {
                    Style = (Style)FindResource("TextoCatalogoPage"),
                    FontSize = captionSize,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                // Binds directly on the row item and shows the value as is.
                color.SetBinding(Label.TextProperty, "DescricaoCorComercial");
                sizeAndColor.Children.Add(color);

                detailsGrid.Children.Add(sizeAndColor);

                details.Children.Add(detailsGrid);
                itemGrid.Children.Add(details);
                // The item grid must come before the separator so the line is drawn beneath each
                // row.
                root.Children.Add(itemGrid);

                // A one-unit-high strip whose colour comes from the CorSeparador resource.
                var separator = new StackLayout
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color)FindResource("CorSeparador")
                };
                root.Children.Add(separator);

                return root;
            }

            /// <summary>
            /// Wraps an icon label in a tappable PancakeView. The tap runs the command found at
            /// commandPath on the "page" element, and the optional trigger is attached to the icon
            /// label.
            /// </summary>
            private Xamarin.Forms.PancakeView.PancakeView CreateCounterButton(string commandPath, string icon, TriggerBase trigger)
            {
                var button = new Xamarin.Forms.PancakeView.PancakeView { Padding = new Thickness(12, 3, 12, 3) };

                var tap = new TapGestureRecognizer();
                // FindByName runs while the template is being built, so a missing "page" name
                // throws before the row exists. The command itself is then resolved through the
                // page's BindingContext.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(commandPath, source: FindByName("page")));
                // The "." path passes the row's own BindingContext as the command parameter, so
                // the command receives the item that was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                button.GestureRecognizers.Add(tap);

                var iconLabel = new Label
                {
                    FontFamily = (string)FindResource("EldavoFontIcon"),
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)FindResource("botãoContadorStyle"),
                    Text = icon,
                    VerticalOptions = LayoutOptions.Center
                };
                // The trigger goes on the icon label, not on the PancakeView that owns the
                // gesture.
                if (trigger != null)
                    iconLabel.Triggers.Add(trigger);

                button.Content = iconLabel;
                return button;
            }

            /// <summary>
            /// Returns the first match for the key. It checks parentValues in order, then the
            /// application resources, and throws KeyNotFoundException carrying the key if neither
            /// has it.
            /// </summary>
            private object FindResource(string key)
            {
                foreach (var value in parentValues)
                {
                    // The IsResourcesCreated check skips providers whose Resources dictionary has
                    // not been created yet.
                    if (value is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out var resource))
                        return resource;
                }

                // Used as the fallback only when no ancestor supplies the key and an Application
                // instance exists.
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var applicationResource))
                    return applicationResource;

                throw new KeyNotFoundException(key);
            }

            /// <summary>
            /// Returns the first element with the given name, taken from the name scope of the
            /// first BindableObject in parentValues that contains it. Entries that are not
            /// bindable, or that have no scope, are skipped, and the method throws
            /// KeyNotFoundException if nothing matches.
            /// </summary>
            private object FindByName(string name)
            {
                foreach (var value in parentValues)
                {
                    if (value is BindableObject bindable)
                    {
                        var scope = Xamarin.Forms.Internals.NameScope.GetNameScope(bindable);
                        // GetNameScope can return null for an element without its own scope. The
                        // null-conditional operator moves on to the next entry in that case.
                        var found = scope?.FindByName(name);
                        if (found != null)
                            return found;
                    }
                }

                throw new KeyNotFoundException(name);
            }
        }
    }
}
