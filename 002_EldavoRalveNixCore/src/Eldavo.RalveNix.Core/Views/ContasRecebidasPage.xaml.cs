/*
 * Builds the received-accounts screen in code: period filter, empty-period message, selectable
 * list and totals panel, each bound by property name to the BindingContext.
 */
using System;
using Prism.Behaviors;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ContasRecebidasPage : ContentPage
    {
        /// <summary>
        /// Assigned in InitializeComponent; holds the bound total-contas label.
        /// </summary>
        private Label TotalContas;

        public ContasRecebidasPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "booleanInvertidoConverter", new BooleanInvertidoConverter() },
                { "decimalParaMoedaConverter", new DecimalParaMoedaConverter() },
                { "enumParaStringConverter", new EnumParaStringConverter() }
            };

            var recursosApp = Application.Current.Resources;
            var tamanhoPequeno = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            BackgroundColor = (Color)recursosApp["BackgroundColorPage"];
            Title = (string)((IMarkupExtension)new TranslateExtension { Text = "ContasRecebidas" }).ProvideValue(null);
            NavigationPage.SetBackButtonTitle(this, "");

            var itemBuscar = new ToolbarItem
            {
                IconImageSource = new FontImageSource
                {
                    FontFamily = (string)recursosApp["EldavoFontIcon"],
                    Glyph = "\uE800",
                    Size = 20
                }
            };
            itemBuscar.SetBinding(MenuItem.CommandProperty, "BuscarRecebidosCommand");
            ToolbarItems.Add(itemBuscar);

            var filtroPeriodo = new FiltroPorPeriodoControle();
            filtroPeriodo.SetBinding(FiltroPorPeriodoControle.DataInicioPeríodoFiltroProperty, "DataInicioPeríodoFiltro");
            filtroPeriodo.SetBinding(FiltroPorPeriodoControle.DataFimPeríodoFiltroProperty, "DataFimPeríodoFiltro");
            filtroPeriodo.SetBinding(FiltroPorPeriodoControle.FiltrarRegistrosCommandProperty, "FiltrarRegistrosCommand");

            var labelSemRegistros = new Label
            {
                Margin = new Thickness(16, 10, 16, 16),
                FontFamily = (string)recursosApp["OpenSansItalic"],
                FontSize = tamanhoPequeno,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = (Color)recursosApp["CorTextoEscuro"],
                Text = (string)((IMarkupExtension)new TranslateExtension { Text = "NãoHáRegistrosParaPeríodo" }).ProvideValue(null)
            };
            labelSemRegistros.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("RegistrosEncontrados", converter: (IValueConverter)Resources["booleanInvertidoConverter"]));

            var listaRecebidos = new ListView
            {
                AutomationId = "Lista de Recebidos",
                Footer = "",
                HasUnevenRows = true,
                SeparatorColor = (Color)recursosApp["CorSeparador"]
            };
            listaRecebidos.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
            listaRecebidos.SetBinding(ListView.ItemsSourceProperty, "Recebidos");
            listaRecebidos.SetBinding(ListView.SelectedItemProperty, "RecebidoSelecionado", BindingMode.TwoWay);

            var comportamentoItemSelecionado = new EventToCommandBehavior
            {
                EventArgsParameterPath = "SelectedItem",
                EventName = "ItemSelected"
            };
            comportamentoItemSelecionado.SetBinding(EventToCommandBehavior.CommandProperty, "ItemSelectedCommand");
            listaRecebidos.Behaviors.Add(comportamentoItemSelecionado);
            listaRecebidos.ItemTemplate = new DataTemplate(new RecebidoCellTemplate().LoadDataTemplate);

            var painelTotais = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.EndAndExpand,
                BackgroundColor = Color.White
            };
            painelTotais.SetBinding(VisualElement.IsVisibleProperty, "VisualizarTotais");
            AbsoluteLayout.SetLayoutBounds(painelTotais, new Rectangle(1, 0.5, 1, 1));
            AbsoluteLayout.SetLayoutFlags(painelTotais, AbsoluteLayoutFlags.All);

            painelTotais.Children.Add(new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = (Color)recursosApp["CorBackground"]
            });

            var gradeTotais = new Grid
            {
                Margin = new Thickness(16, 5, 16, 5),
                Padding = new Thickness(0)
            };
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = 20 });
            gradeTotais.RowDefinitions.Add(new RowDefinition { Height = 20 });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gradeTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var labelTotalItens = new Label
            {
                Text = "Total itens ativo",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontFamily = (string)recursosApp["OpenSansSemiBold"],
                FontSize = tamanhoPequeno,
                TextColor = (Color)recursosApp["CorTextoEscuro"]
            };
            gradeTotais.Children.Add(labelTotalItens, 0, 0);

            var labelValorTotal = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                FontFamily = (string)recursosApp["OpenSansSemiBold"],
                FontSize = tamanhoPequeno,
                TextColor = (Color)recursosApp["CorTextoEscuro"]
            };
            labelValorTotal.SetBinding(Label.TextProperty, "ValorTotalContas", stringFormat: "{0:C}");
            gradeTotais.Children.Add(labelValorTotal, 1, 0);

            var spanTotalReferencias = new Span();
            spanTotalReferencias.SetBinding(Span.TextProperty, "TotalReferencias");
            var labelReferencias = new Label
            {
                FontSize = tamanhoPequeno,
                TextColor = (Color)recursosApp["CorTextoEscuro"],
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Referências: " },
                        spanTotalReferencias
                    }
                }
            };
            gradeTotais.Children.Add(labelReferencias, 0, 1);

            var spanTotalContas = new Span();
            spanTotalContas.SetBinding(Span.TextProperty, "TotalContas");
            TotalContas = new Label
            {
                FontFamily = (string)recursosApp["OpenSansSemiBold"],
                FontSize = tamanhoPequeno,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = (Color)recursosApp["CorTextoEscuro"],
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = "Total contas: " },
                        spanTotalContas
                    }
                }
            };
            gradeTotais.Children.Add(TotalContas, 1, 1);

            painelTotais.Children.Add(gradeTotais);

            Content = new StackLayout
            {
                Children =
                {
                    filtroPeriodo,
                    labelSemRegistros,
                    listaRecebidos,
                    painelTotais
                }
            };
        }
    }
}
