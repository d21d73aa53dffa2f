/*
 * Supplies the item template for the page's list of custom catalogs, where each row shows a
 * catalog's title and creation date beside a tappable delete icon. CriarModeloDeCatálogo returns a
 * DataTemplate whose factory builds a new ViewCell whenever the list needs one, binding its labels
 * to the row item's Título and DataDeCriação. The delete tap binds back to the page, so the
 * command comes from the page's binding context while its parameter is the row item. ObterRecurso
 * supplies the colors and the icon font, checking the page's resources before the application's.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Eldavo.RalveNix.Core.Utils;

namespace Eldavo.RalveNix.Core.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListaCatálogosPersonalizadosPage : ContentPage
    {
        private DataTemplate CriarModeloDeCatálogo()
        {
            // The lambda runs once per cell created, so no control is shared between rows, and
            // resources are looked up again for every cell.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(10, 5, 10, 0),
                    ColumnSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The star column gives the text whatever width the auto column, sized to the
                // delete icon, leaves over.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var informações = new StackLayout
                {
                    Spacing = 2,
                    Margin = new Thickness(16)
                };
                Grid.SetRow(informações, 0);
                Grid.SetColumn(informações, 0);

                var título = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = (Color)ObterRecurso("CorTextoEscuro")
                };
                título.SetBinding(Label.TextProperty, "Título");
                informações.Children.Add(título);

                var textoCriação = new FormattedString();
                textoCriação.Spans.Add(new Span
                {
                    Text = (string)((IMarkupExtension)new TranslateExtension { Text = "CriadoEm" }).ProvideValue(null)
                });
                textoCriação.Spans.Add(new Span { Text = " " });
                var dataDeCriação = new Span();
                // The format gives a two-digit day, a two-digit month and a four-digit year,
                // joined by the current culture's date separator.
                dataDeCriação.SetBinding(Span.TextProperty, new Binding("DataDeCriação", stringFormat: "{0:dd/MM/yyyy}"));
                textoCriação.Spans.Add(dataDeCriação);

                var criação = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    TextColor = (Color)ObterRecurso("CorTextoClaro"),
                    FormattedText = textoCriação
                };
                informações.Children.Add(criação);
                grid.Children.Add(informações);

                var ações = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(ações, 0);
                Grid.SetColumn(ações, 1);

                var excluir = new Label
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
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                var toque = new TapGestureRecognizer();
                // The source is the page because the cell's own binding context is the row item,
                // and the path reads the command from the page's binding context.
                toque.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ExcluirCatálogoCommand", source: this));
                // Binding to "." passes the whole row item as the command parameter, so the
                // command receives the catalog itself.
                toque.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                excluir.GestureRecognizers.Add(toque);
                ações.Children.Add(excluir);
                grid.Children.Add(ações);

                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// A key found in the page's resources wins; otherwise the application dictionary's indexer
        /// is used. Callers cast the result, so a resource of the wrong type fails at that cast.
        /// </summary>
        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            return Application.Current.Resources[chave];
        }
    }
}
