using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Reflection;
using Eldavo.RalveNix.Core.Controles;
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class MinhaMaletaAtualizacaoPage : ContentPage
    {
        private MinhaMaletaAtualizacaoPage page;
        private CustomCollectionView listaProdutos;

        [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            var grid = new Grid();
            var itemTemplate = new DataTemplate();
            listaProdutos = new CustomCollectionView();

            var nameScope = global::Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", this);
            if (StyleId == null)
                StyleId = "page";
            nameScope.RegisterName("listaProdutos", listaProdutos);
            if (listaProdutos.StyleId == null)
                listaProdutos.StyleId = "listaProdutos";
            page = this;

            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("decimalParaMoedaConverter", new DecimalParaMoedaConverter());
            resources.Add("listaPreenchidaParaBooleanoConverter", new ListaPreenchidaParaBooleanoConverter());

            var estadoNormal = new VisualState { Name = "Normal" };
            estadoNormal.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorPrincipal") });
            var estadoDesabilitado = new VisualState { Name = "Disabled" };
            estadoDesabilitado.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ObterRecurso("CorSímboloEscuro") });
            var estadosComuns = new VisualStateGroup { Name = "CommonStates" };
            estadosComuns.States.Add(estadoNormal);
            estadosComuns.States.Add(estadoDesabilitado);
            var gruposDeEstados = new VisualStateGroupList { estadosComuns };
            var botaoContadorStyle = new Style(typeof(Label));
            botaoContadorStyle.Setters.Add(new Setter { Property = VisualStateManager.VisualStateGroupsProperty, Value = gruposDeEstados });
            resources.Add("botãoContadorStyle", botaoContadorStyle);

            NavigationPage.SetHasNavigationBar(this, false);
            BackgroundColor = (Color)ObterRecurso("BackgroundColorPage");
            Title = "Confirmar atualizações";

            var btnFechar = new ToolbarItem();
            btnFechar.SetBinding(MenuItem.CommandProperty, new Binding("FecharDetalhesCommand"));
            btnFechar.IconImageSource = new FontImageSource
            {
                FontFamily = (string)ObterRecurso("EldavoFontIcon"),
                Glyph = "\uE80F",
                Size = 25
            };
            ToolbarItems.Add(btnFechar);

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var lblInstrucao = new Label
            {
                Margin = new Thickness(20, 15, 20, 15),
                LineBreakMode = LineBreakMode.WordWrap,
                FontFamily = (string)ObterRecurso("OpenSansSemiBold"),
                Style = (Style)ObterRecurso("TextoCatalogoPage"),
                FontSize = Device.GetNamedSize(NamedSize.Header, typeof(Label)),
                Text = "Valide a quantidade de peças antes de confirmar as alterações",
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(lblInstrucao, 0);
            Grid.SetColumn(lblInstrucao, 0);
            grid.Children.Add(lblInstrucao);

            Grid.SetRow(listaProdutos, 1);
            Grid.SetColumn(listaProdutos, 0);
            listaProdutos.SetValue(global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.SeparatorStyleProperty, global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.SeparatorStyle.FullWidth);
            listaProdutos.AutomationId = "Lista de Produtos";
            listaProdutos.HorizontalOptions = LayoutOptions.CenterAndExpand;
            listaProdutos.SetValue(CustomCollectionView.ColunasLayoutProperty, 1);
            listaProdutos.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MaletaProdutos", BindingMode.TwoWay));
            listaProdutos.Footer = "";
            ((global::Xamarin.Forms.Internals.IDataTemplate)itemTemplate).LoadTemplate = LoadDataTemplate;
            listaProdutos.ItemTemplate = itemTemplate;
            grid.Children.Add(listaProdutos);

            var stackTotais = new StackLayout { Spacing = 0 };
            Grid.SetRow(stackTotais, 2);
            Grid.SetColumn(stackTotais, 0);
            stackTotais.SetBinding(VisualElement.IsVisibleProperty, new Binding("VisualizarTotais"));

            stackTotais.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorBackground")
            });

            var stackBotoes = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 0, 0)
            };
            stackBotoes.SetBinding(VisualElement.IsVisibleProperty, new Binding("AlteraçõesNaLista"));

            var btnConfirmar = new Button();
            btnConfirmar.Text = (string)new TranslateExtension { Text = "Confirmar" }.ProvideValue(null);
            btnConfirmar.Style = (Style)ObterRecurso("styleBotãoAção");
            btnConfirmar.HeightRequest = 30;
            btnConfirmar.WidthRequest = 160;
            btnConfirmar.CornerRadius = 19;
            btnConfirmar.Margin = new Thickness(5, 0, 5, 16);
            btnConfirmar.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
            btnConfirmar.FontAttributes = FontAttributes.Bold;
            btnConfirmar.VerticalOptions = LayoutOptions.End;
            btnConfirmar.HorizontalOptions = LayoutOptions.End;
            btnConfirmar.SetBinding(Button.CommandProperty, new Binding("SalvarAlteracoesCommand"));
            stackBotoes.Children.Add(btnConfirmar);

            var btnCancelar = new Button();
            btnCancelar.Text = (string)new TranslateExtension { Text = "Cancelar" }.ProvideValue(null);
            btnCancelar.Style = (Style)ObterRecurso("styleBotãoAção");
            btnCancelar.HeightRequest = 30;
            btnCancelar.WidthRequest = 160;
            btnCancelar.CornerRadius = 19;
            btnCancelar.Margin = new Thickness(5, 0, 5, 16);
            btnCancelar.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Button));
            btnCancelar.FontAttributes = FontAttributes.Bold;
            btnCancelar.VerticalOptions = LayoutOptions.End;
            btnCancelar.HorizontalOptions = LayoutOptions.End;
            btnCancelar.SetBinding(Button.CommandProperty, new Binding("CancelarCommand"));
            stackBotoes.Children.Add(btnCancelar);

            stackTotais.Children.Add(stackBotoes);

            stackTotais.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = (Color)ObterRecurso("CorSeparador")
            });

            grid.Children.Add(stackTotais);
            Content = grid;
        }

        private object ObterRecurso(string chave)
        {
            if (Resources != null && Resources.TryGetValue(chave, out var valor))
                return valor;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(chave, out valor))
                return valor;
            throw new KeyNotFoundException($"Recurso '{chave}' não encontrado.");
        }
    }
}
