/*
 * Builds the discount-setup page in code: two discount entries shake and turn red when the view
 * model flags them invalid, and leave-field events and the save button call view-model commands.
 */
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.Utils;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class ConfiguraçãoPreçoProdutoPage : ContentPage
    {
        private Xamarin.Forms.PancakeView.PancakeView pancakeViewDescontoPorcentagem;
        private Entry campoValorDescontoPorcentagem;
        private Label sinalPorcentagem;
        private Xamarin.Forms.PancakeView.PancakeView pancakeViewDescontoReais;
        private Entry campoValorDescontoReais;
        private Label sinalReal;
        private Label total;

        /// <summary>
        /// Both storyboards are added to Resources before the error triggers that start them are
        /// built.
        /// </summary>
        private void InitializeComponent()
        {
            var decimalParaStringConverter = new DecimalParaStringConverter();
            var decimalParaMoedaConverter = new DecimalParaMoedaConverter();

            pancakeViewDescontoPorcentagem = new Xamarin.Forms.PancakeView.PancakeView();
            campoValorDescontoPorcentagem = new Entry();
            sinalPorcentagem = new Label();
            pancakeViewDescontoReais = new Xamarin.Forms.PancakeView.PancakeView();
            campoValorDescontoReais = new Entry();
            sinalReal = new Label();
            total = new Label();

            pancakeViewDescontoPorcentagem.StyleId = "pancakeViewDescontoPorcentagem";
            campoValorDescontoPorcentagem.StyleId = "campoValorDescontoPorcentagem";
            sinalPorcentagem.StyleId = "sinalPorcentagem";
            pancakeViewDescontoReais.StyleId = "pancakeViewDescontoReais";
            campoValorDescontoReais.StyleId = "campoValorDescontoReais";
            sinalReal.StyleId = "sinalReal";
            total.StyleId = "total";

            var recursos = new ResourceDictionary();
            recursos.Add("decimalParaStringConverter", decimalParaStringConverter);
            recursos.Add("decimalParaMoedaConverter", decimalParaMoedaConverter);

            BackgroundColor = (Color)ObterRecurso("BackgroundColorPage");
            Title = Traduzir("ConfigurarPreço");
            NavigationPage.SetBackButtonTitle(this, "");
            Resources.Add(recursos);

            var storyBoardPorcentagem = new Xamanimation.StoryBoard();

            var animationCampoPorcentagem = new Xamanimation.ShakeAnimation();
            animationCampoPorcentagem.Target = campoValorDescontoPorcentagem;
            animationCampoPorcentagem.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardPorcentagem.Animations.Add(animationCampoPorcentagem);

            var animationPorcentagem = new Xamanimation.ShakeAnimation();
            animationPorcentagem.Target = pancakeViewDescontoPorcentagem;
            animationPorcentagem.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardPorcentagem.Animations.Add(animationPorcentagem);

            var animationSinalPorcentagem = new Xamanimation.ShakeAnimation();
            animationSinalPorcentagem.Target = sinalPorcentagem;
            animationSinalPorcentagem.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardPorcentagem.Animations.Add(animationSinalPorcentagem);

            Resources.Add("storyBoardPorcentagem", storyBoardPorcentagem);

            var storyBoardReais = new Xamanimation.StoryBoard();

            var animationPorcentagemReais = new Xamanimation.ShakeAnimation();
            animationPorcentagemReais.Target = campoValorDescontoReais;
            animationPorcentagemReais.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardReais.Animations.Add(animationPorcentagemReais);

            var animationDescontoReais = new Xamanimation.ShakeAnimation();
            animationDescontoReais.Target = pancakeViewDescontoReais;
            animationDescontoReais.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardReais.Animations.Add(animationDescontoReais);

            var animationSinalReal = new Xamanimation.ShakeAnimation();
            animationSinalReal.Target = sinalReal;
            animationSinalReal.SetValue(Xamanimation.AnimationBase.DurationProperty, "1000");
            storyBoardReais.Animations.Add(animationSinalReal);

            Resources.Add("storyBoardReais", storyBoardReais);

            var stackLayoutPrincipal = new StackLayout();
            stackLayoutPrincipal.SetValue(View.MarginProperty, new Thickness(16, 16, 16, 0));

            var grid = new Grid();
            grid.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 16));

            var colunaImagem = new ColumnDefinition();
            colunaImagem.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            grid.ColumnDefinitions.Add(colunaImagem);

            var colunaTítulo = new ColumnDefinition();
            colunaTítulo.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
            grid.ColumnDefinitions.Add(colunaTítulo);

            var colunaPreço = new ColumnDefinition();
            colunaPreço.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
            grid.ColumnDefinitions.Add(colunaPreço);

            var imagemPrincipalProduto = new FFImageLoading.Forms.CachedImage();
            imagemPrincipalProduto.SetValue(Grid.ColumnProperty, 0);
            imagemPrincipalProduto.SetValue(View.MarginProperty, new Thickness(0, 0, 16, 0));
            imagemPrincipalProduto.SetValue(FFImageLoading.Forms.CachedImage.CacheDurationProperty, new System.TimeSpan(10, 0, 0, 0));
            imagemPrincipalProduto.SetValue(FFImageLoading.Forms.CachedImage.DownsampleToViewSizeProperty, true);
            imagemPrincipalProduto.SetValue(FFImageLoading.Forms.CachedImage.ErrorPlaceholderProperty, new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("placeholder"));
            imagemPrincipalProduto.SetValue(VisualElement.HeightRequestProperty, 30.0);
            imagemPrincipalProduto.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding { Path = "Produto.ImagemPrincipal" });
            imagemPrincipalProduto.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            imagemPrincipalProduto.SetValue(VisualElement.WidthRequestProperty, 30.0);
            grid.Children.Add(imagemPrincipalProduto);

            var stackLayoutTítulo = new StackLayout();
            stackLayoutTítulo.SetValue(Grid.ColumnProperty, 1);
            stackLayoutTítulo.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

            var labelTítulo = new Label();
            labelTítulo.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Small"));
            labelTítulo.SetBinding(Label.TextProperty, new Binding { Path = "Produto.TítuloCompleto" });
            stackLayoutTítulo.Children.Add(labelTítulo);

            var labelCódigo = new Label();
            labelCódigo.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Caption"));
            labelCódigo.SetBinding(Label.TextProperty, new Binding { StringFormat = "Cód. {0}", Path = "Produto.CódigoProduto" });
            stackLayoutTítulo.Children.Add(labelCódigo);

            grid.Children.Add(stackLayoutTítulo);

            var labelPreçoComDesconto = new Label();
            labelPreçoComDesconto.SetValue(Grid.ColumnProperty, 2);
            labelPreçoComDesconto.SetBinding(Label.TextProperty, new Binding { Converter = decimalParaMoedaConverter, Path = "PreçoComConfiguraçãoDePreçoAplicada" });
            labelPreçoComDesconto.SetValue(Label.FontFamilyProperty, (string)ObterRecurso("OpenSansBold"));
            labelPreçoComDesconto.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            grid.Children.Add(labelPreçoComDesconto);

            stackLayoutPrincipal.Children.Add(grid);

            var separador = new BoxView();
            separador.SetValue(View.MarginProperty, new Thickness(43, 0, -16, 0));
            separador.SetValue(VisualElement.BackgroundColorProperty, (Color)ObterRecurso("CorSeparador"));
            separador.SetValue(VisualElement.HeightRequestProperty, 1.0);
            stackLayoutPrincipal.Children.Add(separador);

            var stackLayoutDescontos = new StackLayout();
            stackLayoutDescontos.SetValue(View.MarginProperty, new Thickness(0, 5, 0, 0));

            var label1DescontoReferenteÀ = new StackLayout();
            label1DescontoReferenteÀ.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 20));
            label1DescontoReferenteÀ.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

            var labelDescontoPorcentagem = new Label();
            labelDescontoPorcentagem.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            labelDescontoPorcentagem.SetValue(Label.TextProperty, Traduzir("DescontoPorcentagem"));
            labelDescontoPorcentagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            label1DescontoReferenteÀ.Children.Add(labelDescontoPorcentagem);

            pancakeViewDescontoPorcentagem.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));
            pancakeViewDescontoPorcentagem.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            pancakeViewDescontoPorcentagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.Start);
            pancakeViewDescontoPorcentagem.SetValue(VisualElement.WidthRequestProperty, 91.0);

            var absoluteCampoValorDescontoPorcentagem = new AbsoluteLayout();
            absoluteCampoValorDescontoPorcentagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            campoValorDescontoPorcentagem.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));
            campoValorDescontoPorcentagem.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            campoValorDescontoPorcentagem.SetValue(VisualElement.HeightRequestProperty, 34.0);
            campoValorDescontoPorcentagem.SetValue(Entry.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
            campoValorDescontoPorcentagem.SetValue(Entry.PlaceholderProperty, "0,0");
            campoValorDescontoPorcentagem.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));
            campoValorDescontoPorcentagem.SetBinding(Entry.TextProperty, new Binding
            {
                Converter = decimalParaStringConverter,
                ConverterParameter = "1",
                Path = "ValorDescontoEmPorcentagem"
            });
            campoValorDescontoPorcentagem.SetValue(InputView.TextColorProperty, (Color)ObterRecurso("CorTextoEscuro"));
            campoValorDescontoPorcentagem.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            campoValorDescontoPorcentagem.SetValue(VisualElement.WidthRequestProperty, 91.0);

            campoValorDescontoPorcentagem.Behaviors.Add(new Eldavo.RalveNix.Core.Behaviors.MáscaraNúmeroBehavior()
            {
                QuantidadeCasasDecimais = 1
            });

            var comandoUnfocused = new Prism.Behaviors.EventToCommandBehavior();
            comandoUnfocused.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, new Binding { Path = "AnimarValorTotalCommand" });
            comandoUnfocused.SetValue(Prism.Behaviors.EventToCommandBehavior.EventNameProperty, "Unfocused");
            campoValorDescontoPorcentagem.Behaviors.Add(comandoUnfocused);

            var triggerErro = new DataTrigger(typeof(Entry));
            triggerErro.Binding = new Binding { Path = "ValorDescontoPorcentagemÉInvalido" };
            triggerErro.Value = "True";
            var comandoIniciarPorcentagem = new Xamanimation.BeginAnimation();
            comandoIniciarPorcentagem.Animation = storyBoardPorcentagem;
            triggerErro.EnterActions.Add(comandoIniciarPorcentagem);

            var estiloErro = new Setter();
            estiloErro.Property = Entry.TextColorProperty;
            estiloErro.Value = (Color)ObterRecurso("CorSecundaria");

            triggerErro.Setters.Add(estiloErro);

            campoValorDescontoPorcentagem.Triggers.Add(triggerErro);

            absoluteCampoValorDescontoPorcentagem.Children.Add(campoValorDescontoPorcentagem);

            sinalPorcentagem.SetValue(View.MarginProperty, new Thickness(5));
            sinalPorcentagem.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 40, 30));
            sinalPorcentagem.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);
            sinalPorcentagem.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            sinalPorcentagem.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            sinalPorcentagem.SetValue(Label.TextProperty, "%");
            sinalPorcentagem.SetValue(Label.TextColorProperty, (Color)ObterRecurso("CorTextoEscuro"));
            absoluteCampoValorDescontoPorcentagem.Children.Add(sinalPorcentagem);

            pancakeViewDescontoPorcentagem.SetValue(ContentView.ContentProperty, absoluteCampoValorDescontoPorcentagem);

            label1DescontoReferenteÀ.Children.Add(pancakeViewDescontoPorcentagem);

            stackLayoutDescontos.Children.Add(label1DescontoReferenteÀ);

            var labelMensagemErroPorcentagem = new Label();
            labelMensagemErroPorcentagem.SetValue(View.MarginProperty, new Thickness(0, -20, 0, 10));
            labelMensagemErroPorcentagem.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ValorDescontoPorcentagemÉInvalido" });
            labelMensagemErroPorcentagem.SetValue(VisualElement.StyleProperty, (Style)ObterRecurso("StyleMensagemDeValidação"));
            labelMensagemErroPorcentagem.SetValue(Label.TextProperty, Traduzir("DescontoMáximoDeCemPorcento"));
            stackLayoutDescontos.Children.Add(labelMensagemErroPorcentagem);

            var label1DescontoReais = new StackLayout();
            label1DescontoReais.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 5));
            label1DescontoReais.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

            var labelDescontoReais = new Label();
            labelDescontoReais.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            labelDescontoReais.SetValue(Label.TextProperty, Traduzir("DescontoReais"));
            labelDescontoReais.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
            label1DescontoReais.Children.Add(labelDescontoReais);

            pancakeViewDescontoReais.SetValue(Xamarin.Forms.PancakeView.PancakeView.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));
            pancakeViewDescontoReais.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            pancakeViewDescontoReais.SetValue(VisualElement.WidthRequestProperty, 91.0);

            var absoluteCampoValorDescontoReais = new AbsoluteLayout();
            absoluteCampoValorDescontoReais.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            campoValorDescontoReais.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));
            campoValorDescontoReais.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            campoValorDescontoReais.SetValue(VisualElement.HeightRequestProperty, 34.0);
            campoValorDescontoReais.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            campoValorDescontoReais.SetValue(Entry.HorizontalTextAlignmentProperty, new TextAlignmentConverter().ConvertFromInvariantString("End"));
            campoValorDescontoReais.SetValue(InputView.KeyboardProperty, new KeyboardTypeConverter().ConvertFromInvariantString("Numeric"));

            campoValorDescontoReais.SetValue(Entry.PlaceholderProperty, "0,0");
            campoValorDescontoReais.SetBinding(Entry.TextProperty, new Binding
            {
                Converter = decimalParaStringConverter,
                Path = "ValorDescontoEmReais"
            });
            campoValorDescontoReais.SetValue(InputView.TextColorProperty, (Color)ObterRecurso("CorTextoEscuro"));
            campoValorDescontoReais.SetValue(VisualElement.WidthRequestProperty, 91.0);

            campoValorDescontoReais.Behaviors.Add(new Eldavo.RalveNix.Core.Behaviors.MáscaraNúmeroBehavior());

            var comandoUnfocused1 = new Prism.Behaviors.EventToCommandBehavior();
            comandoUnfocused1.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, new Binding { Path = "AnimarValorTotalCommand" });
            comandoUnfocused1.SetValue(Prism.Behaviors.EventToCommandBehavior.EventNameProperty, "Unfocused");
            campoValorDescontoReais.Behaviors.Add(comandoUnfocused1);

            var triggerErro1 = new DataTrigger(typeof(Entry));
            triggerErro1.Binding = new Binding { Path = "ValorDescontoReaisÉInvalido" };
            triggerErro1.Value = "True";
            var comandoIniciarPorcentagem1 = new Xamanimation.BeginAnimation();
            comandoIniciarPorcentagem1.Animation = storyBoardReais;
            triggerErro1.EnterActions.Add(comandoIniciarPorcentagem1);

            var estiloErro1 = new Setter();
            estiloErro1.Property = Entry.TextColorProperty;
            estiloErro1.Value = (Color)ObterRecurso("CorSecundaria");

            triggerErro1.Setters.Add(estiloErro1);

            campoValorDescontoReais.Triggers.Add(triggerErro1);

            absoluteCampoValorDescontoReais.Children.Add(campoValorDescontoReais);

            sinalReal.SetValue(View.MarginProperty, new Thickness(5));
            sinalReal.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 40, 30));
            sinalReal.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);
            sinalReal.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            sinalReal.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            sinalReal.SetValue(Label.TextProperty, "R$");
            sinalReal.SetValue(Label.TextColorProperty, (Color)ObterRecurso("CorTextoEscuro"));
            absoluteCampoValorDescontoReais.Children.Add(sinalReal);

            pancakeViewDescontoReais.SetValue(ContentView.ContentProperty, absoluteCampoValorDescontoReais);

            label1DescontoReais.Children.Add(pancakeViewDescontoReais);

            stackLayoutDescontos.Children.Add(label1DescontoReais);

            var labelErroDescontoEmReais = new Label();
            labelErroDescontoEmReais.SetValue(View.MarginProperty, new Thickness(0, -10, 0, 0));
            labelErroDescontoEmReais.SetBinding(VisualElement.IsVisibleProperty, new Binding { Path = "ValorDescontoReaisÉInvalido" });
            labelErroDescontoEmReais.SetValue(VisualElement.StyleProperty, (Style)ObterRecurso("StyleMensagemDeValidação"));
            labelErroDescontoEmReais.SetValue(Label.TextProperty, Traduzir("ODescontoDaConfiguraçãoPreçoProdutoNãoPodeSerMaiorQueOValorInicialDoProduto"));
            stackLayoutDescontos.Children.Add(labelErroDescontoEmReais);

            stackLayoutPrincipal.Children.Add(stackLayoutDescontos);

            var customHeader2 = new BoxView();
            customHeader2.SetValue(View.MarginProperty, new Thickness(-16, 0, -16, 0));
            customHeader2.SetValue(VisualElement.BackgroundColorProperty, (Color)ObterRecurso("CorSeparador"));
            customHeader2.SetValue(VisualElement.HeightRequestProperty, 1.0);
            stackLayoutPrincipal.Children.Add(customHeader2);

            var label1ValorTotal = new StackLayout();
            label1ValorTotal.SetValue(View.MarginProperty, new Thickness(0, 16, 0, 0));
            label1ValorTotal.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);

            var labelValorComDesconto = new Label();
            labelValorComDesconto.SetValue(Label.FontFamilyProperty, (string)ObterRecurso("OpenSansSemiBold"));
            labelValorComDesconto.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            labelValorComDesconto.SetValue(Label.TextProperty, Traduzir("ValorComDesconto"));
            label1ValorTotal.Children.Add(labelValorComDesconto);

            total.SetValue(Grid.RowProperty, 5);
            total.SetValue(Grid.ColumnProperty, 1);
            total.SetValue(Label.FontAttributesProperty, new FontAttributesConverter().ConvertFromInvariantString("Bold"));
            total.SetValue(Label.FontFamilyProperty, (string)ObterRecurso("OpenSansBold"));
            total.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            total.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            total.SetValue(Label.TextColorProperty, (Color)ObterRecurso("CorTextoEscuro"));
            label1ValorTotal.Children.Add(total);

            stackLayoutPrincipal.Children.Add(label1ValorTotal);

            var labelAviso = new Label();
            labelAviso.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 4));
            labelAviso.SetValue(Label.FontProperty, new FontTypeConverter().ConvertFromInvariantString("Small"));
            labelAviso.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            labelAviso.SetValue(Label.TextProperty, Traduzir("AvisoMudançaDePreçoProduto"));
            labelAviso.SetValue(Label.TextColorProperty, (Color)ObterRecurso("CorTextoClaro"));
            labelAviso.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            stackLayoutPrincipal.Children.Add(labelAviso);

            var botãoAção = new Button();
            botãoAção.SetValue(View.MarginProperty, new Thickness(14, 16));
            botãoAção.SetValue(Button.CornerRadiusProperty, 19);
            botãoAção.SetValue(VisualElement.HeightRequestProperty, 40.0);
            botãoAção.SetValue(Button.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("Body"));
            botãoAção.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            botãoAção.SetValue(VisualElement.StyleProperty, (Style)ObterRecurso("styleBotãoAção"));
            botãoAção.SetValue(Button.TextProperty, Traduzir("SalvarConfiguração"));
            botãoAção.SetBinding(Button.IsEnabledProperty, new Binding { Path = "BotãoSalvarEstáHabilitado" });
            botãoAção.SetBinding(Button.CommandProperty, new Binding { Path = "SalvarConfiguraçãoDePreçoCommand" });
            stackLayoutPrincipal.Children.Add(botãoAção);

            Content = stackLayoutPrincipal;
        }

        private object ObterRecurso(string chave)
        {
            // Page resources win over same-named application resources.
            if (Resources.TryGetValue(chave, out object valor))
                return valor;

            return Application.Current.Resources[chave];
        }

        private static string Traduzir(string chave)
        {
            // Resolves the text with a null service provider.
            return (string)((IMarkupExtension)new TranslateExtension { Text = chave }).ProvideValue(null);
        }
    }
}
