using System;
using System.Collections.Generic;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Eldavo.RalveNix.Core.Views
{
  public partial class MinhaMaletaVendaPage : ContentPage
  {
    private MinhaMaletaVendaPage page;
    private CustomCollectionView listaProdutos;
    private Label Peças;

    [System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private void InitializeComponent()
    {
      var recursos = new ResourceDictionary();
      var grid = new Grid();
      var colecaoProdutos = new CustomCollectionView();
      var templateProduto = new DataTemplate();
      var labelPeças = new Label();

      INameScope escopo = NameScope.GetNameScope(this) ?? new NameScope();
      NameScope.SetNameScope(this, escopo);
      escopo.RegisterName("page", this);
      if (StyleId == null)
        StyleId = "page";
      escopo.RegisterName("listaProdutos", colecaoProdutos);
      if (colecaoProdutos.StyleId == null)
        colecaoProdutos.StyleId = "listaProdutos";
      escopo.RegisterName("Peças", labelPeças);
      if (labelPeças.StyleId == null)
        labelPeças.StyleId = "Peças";
      page = this;
      listaProdutos = colecaoProdutos;
      Peças = labelPeças;

      Resources = recursos;
      recursos.Add("decimalParaMoedaConverter", new DecimalParaMoedaConverter());
      recursos.Add("listaPreenchidaParaBooleanoConverter", new ListaPreenchidaParaBooleanoConverter());

      var estadoNormal = new VisualState { Name = "Normal" };
      estadoNormal.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorPrincipal") });
      var estadoDesabilitado = new VisualState { Name = "Disabled" };
      estadoDesabilitado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorSímboloEscuro") });
      var grupoEstados = new VisualStateGroup { Name = "CommonStates" };
      grupoEstados.States.Add(estadoNormal);
      grupoEstados.States.Add(estadoDesabilitado);
      var listaGruposEstados = new VisualStateGroupList { grupoEstados };
      var botãoContadorStyle = new Style(typeof (Label));
      botãoContadorStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = listaGruposEstados });
      recursos.Add("botãoContadorStyle", botãoContadorStyle);

      Title = "Resumo de Venda";
      BackgroundColor = (Color) ObterRecurso("BackgroundColorPage");
      Padding = new Thickness(0.0);
      Resources = recursos;

      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

      var labelInstrução = new Label
      {
        Margin = new Thickness(20.0, 15.0, 20.0, 15.0),
        LineBreakMode = LineBreakMode.WordWrap,
        FontFamily = (string) ObterRecurso("OpenSansSemiBold"),
        Style = (Style) ObterRecurso("TextoCatalogoPage"),
        FontSize = Device.GetNamedSize(NamedSize.Header, typeof (Label)),
        Text = "Valide a quantidade de peças antes de confirmar sua venda",
        HorizontalTextAlignment = TextAlignment.Center
      };
      Grid.SetRow(labelInstrução, 0);
      Grid.SetColumn(labelInstrução, 0);
      grid.Children.Add(labelInstrução);

      Grid.SetRow(colecaoProdutos, 1);
      Grid.SetColumn(colecaoProdutos, 0);
      colecaoProdutos.SetValue(iOSSpecific.ListView.SeparatorStyleProperty, iOSSpecific.SeparatorStyle.FullWidth);
      colecaoProdutos.AutomationId = "Lista de Produtos";
      colecaoProdutos.SetValue(CustomCollectionView.ColunasLayoutProperty, 1);
      colecaoProdutos.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MaletaProdutos", BindingMode.TwoWay));
      colecaoProdutos.SetValue(StructuredItemsView.FooterProperty, "");
      var carregadorTemplate = new ProdutoDaMaletaTemplate
      {
        root = this,
        parentValues = new object[] { templateProduto, colecaoProdutos, grid, this }
      };
      ((IDataTemplate) templateProduto).LoadTemplate = new Func<object>(carregadorTemplate.LoadDataTemplate);
      colecaoProdutos.SetValue(ItemsView.ItemTemplateProperty, templateProduto);
      grid.Children.Add(colecaoProdutos);

      var painelTotais = new StackLayout();
      Grid.SetRow(painelTotais, 2);
      Grid.SetColumn(painelTotais, 0);
      painelTotais.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisualizarTotais"));
      painelTotais.Spacing = 0.0;

      var separadorSuperior = new BoxView
      {
        HeightRequest = 1.0,
        BackgroundColor = (Color) ObterRecurso("CorBackground")
      };
      painelTotais.Children.Add(separadorSuperior);

      var gridTotais = new Grid
      {
        Margin = new Thickness(16.0, 5.0, 16.0, 5.0),
        Padding = new Thickness(0.0)
      };
      gridTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20.0) });
      gridTotais.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20.0) });
      gridTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
      gridTotais.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

      var labelTotalSugerido = new Label
      {
        Text = "Total Sugerido",
        HorizontalOptions = LayoutOptions.StartAndExpand,
        FontFamily = (string) ObterRecurso("OpenSansSemiBold"),
        FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label)),
        TextColor = (Color) ObterRecurso("CorTextoEscuro")
      };
      Grid.SetRow(labelTotalSugerido, 0);
      Grid.SetColumn(labelTotalSugerido, 0);
      gridTotais.Children.Add(labelTotalSugerido);

      var labelValorTotal = new Label();
      Grid.SetRow(labelValorTotal, 0);
      Grid.SetColumn(labelValorTotal, 1);
      labelValorTotal.SetBinding(Label.TextProperty, new Binding("ValorTotalMaleta", stringFormat: "{0:C}"));
      labelValorTotal.HorizontalOptions = LayoutOptions.EndAndExpand;
      labelValorTotal.FontFamily = (string) ObterRecurso("OpenSansSemiBold");
      labelValorTotal.FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label));
      labelValorTotal.TextColor = (Color) ObterRecurso("CorTextoEscuro");
      gridTotais.Children.Add(labelValorTotal);

      var labelReferências = new Label();
      Grid.SetRow(labelReferências, 1);
      Grid.SetColumn(labelReferências, 0);
      labelReferências.FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label));
      labelReferências.TextColor = (Color) ObterRecurso("CorTextoEscuro");
      labelReferências.HorizontalOptions = LayoutOptions.StartAndExpand;
      var textoReferências = new FormattedString();
      textoReferências.Spans.Add(new Span { Text = "Referências: " });
      var spanTotalReferências = new Span();
      spanTotalReferências.SetBinding(Span.TextProperty, new Binding("TotalReferencias"));
      textoReferências.Spans.Add(spanTotalReferências);
      labelReferências.FormattedText = textoReferências;
      gridTotais.Children.Add(labelReferências);

      Grid.SetRow(labelPeças, 1);
      Grid.SetColumn(labelPeças, 1);
      labelPeças.FontFamily = (string) ObterRecurso("OpenSansSemiBold");
      labelPeças.FontSize = Device.GetNamedSize(NamedSize.Small, typeof (Label));
      labelPeças.HorizontalOptions = LayoutOptions.EndAndExpand;
      labelPeças.TextColor = (Color) ObterRecurso("CorTextoEscuro");
      var textoPeças = new FormattedString();
      textoPeças.Spans.Add(new Span { Text = "Peças: " });
      var spanTotalPeças = new Span();
      spanTotalPeças.SetBinding(Span.TextProperty, new Binding("TotalPeças"));
      textoPeças.Spans.Add(spanTotalPeças);
      labelPeças.FormattedText = textoPeças;
      gridTotais.Children.Add(labelPeças);

      painelTotais.Children.Add(gridTotais);

      var painelBotões = new StackLayout
      {
        Orientation = StackOrientation.Horizontal,
        HorizontalOptions = LayoutOptions.CenterAndExpand
      };
      painelBotões.SetBinding(VisualElement.IsVisibleProperty, new Binding("AlteraçõesNaLista"));
      painelBotões.Margin = new Thickness(0.0, 0.0, 0.0, 0.0);

      var botãoConfirmar = new Button
      {
        Text = (string) ((IMarkupExtension) new TranslateExtension { Text = "Confirmar" }).ProvideValue(null),
        Style = (Style) ObterRecurso("styleBotãoAção"),
        HeightRequest = 30.0,
        WidthRequest = 160.0,
        CornerRadius = 19,
        Margin = new Thickness(5.0, 0.0, 5.0, 16.0),
        FontSize = Device.GetNamedSize(NamedSize.Body, typeof (Button)),
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.End,
        HorizontalOptions = LayoutOptions.End
      };
      botãoConfirmar.SetBinding(Button.CommandProperty, new Binding("SalvarItensVendidosCommand"));
      painelBotões.Children.Add(botãoConfirmar);

      var botãoCancelar = new Button
      {
        Text = (string) ((IMarkupExtension) new TranslateExtension { Text = "Cancelar" }).ProvideValue(null),
        Style = (Style) ObterRecurso("styleBotãoAção"),
        HeightRequest = 30.0,
        WidthRequest = 160.0,
        CornerRadius = 19,
        Margin = new Thickness(5.0, 0.0, 5.0, 16.0),
        FontSize = Device.GetNamedSize(NamedSize.Body, typeof (Button)),
        FontAttributes = FontAttributes.Bold,
        VerticalOptions = LayoutOptions.End,
        HorizontalOptions = LayoutOptions.End
      };
      botãoCancelar.SetBinding(Button.CommandProperty, new Binding("CancelarCommand"));
      painelBotões.Children.Add(botãoCancelar);

      painelTotais.Children.Add(painelBotões);

      var separadorInferior = new BoxView
      {
        HeightRequest = 1.0,
        BackgroundColor = (Color) ObterRecurso("CorSeparador")
      };
      painelTotais.Children.Add(separadorInferior);

      grid.Children.Add(painelTotais);
      Content = grid;
    }

    private object ObterRecurso(string chave)
    {
      if (Resources != null && Resources.TryGetValue(chave, out object valor))
        return valor;
      if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(chave, out valor))
        return valor;
      throw new KeyNotFoundException($"Recurso '{chave}' não encontrado.");
    }
  }
}
