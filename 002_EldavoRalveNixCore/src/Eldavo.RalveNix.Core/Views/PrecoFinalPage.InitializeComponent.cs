/*
 * Builds the final-price page in code: a total label, discount entries in percent and in reais, a
 * surcharge entry, and close and continue buttons, all bound to PrecoFinalPageViewModel. Each
 * entry calls the view model's total-animation command when it loses focus, and the two discount
 * entries turn red while their invalid flag is true.
 */
using Eldavo.RalveNix.Core.Converters;
using Eldavo.RalveNix.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;

namespace Eldavo.RalveNix.Core.Views
{
    public partial class PrecoFinalPage : ContentPage
    {
        /// <summary>
        /// Shows Carrinho.ValorOriginalVenda formatted as currency by the converter.
        /// </summary>
        private Label total;
        private Entry CampoValorDescontoPorcentagem;
        private Label SinalPorcentagem;
        private PancakeView PancakeViewDescontoPorcentagem;
        private Label SinalReal;
        private Entry CampoValorDescontoReais;
        private PancakeView PancakeViewDescontoReais;

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary { { "decimalParaMoedaConverter", new DecimalParaMoedaConverter() } };
            var botãoFechar = new Button { Text = "Fechar", HorizontalOptions = LayoutOptions.End };
            botãoFechar.SetBinding(Button.CommandProperty, nameof(PrecoFinalPageViewModel.FecharPáginaCommand));

            total = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            total.SetBinding(Label.TextProperty, "Carrinho.ValorOriginalVenda", converter: new DecimalParaMoedaConverter());

            CampoValorDescontoPorcentagem = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
            CampoValorDescontoPorcentagem.SetBinding(Entry.TextProperty, nameof(PrecoFinalPageViewModel.ValorDescontoEmPorcentagem), BindingMode.TwoWay);
            CampoValorDescontoPorcentagem.Triggers.Add(CriarTriggerValorInválido(nameof(PrecoFinalPageViewModel.ValorDescontoPorcentagemÉInvalido)));
            CampoValorDescontoPorcentagem.Behaviors.Add(CriarAnimaçãoDoTotalAoSair());
            SinalPorcentagem = new Label { Text = "%", VerticalTextAlignment = TextAlignment.Center };
            PancakeViewDescontoPorcentagem = new PancakeView
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { CampoValorDescontoPorcentagem, SinalPorcentagem }
                }
            };

            SinalReal = new Label { Text = "R$", VerticalTextAlignment = TextAlignment.Center };
            CampoValorDescontoReais = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
            CampoValorDescontoReais.SetBinding(Entry.TextProperty, nameof(PrecoFinalPageViewModel.ValorDescontoEmReais), BindingMode.TwoWay);
            CampoValorDescontoReais.Triggers.Add(CriarTriggerValorInválido(nameof(PrecoFinalPageViewModel.ValorDescontoReaisÉInvalido)));
            CampoValorDescontoReais.Behaviors.Add(CriarAnimaçãoDoTotalAoSair());
            PancakeViewDescontoReais = new PancakeView
            {
                Content = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { SinalReal, CampoValorDescontoReais }
                }
            };

            var campoAcréscimo = new Entry { Keyboard = Keyboard.Numeric };
            campoAcréscimo.SetBinding(Entry.TextProperty, nameof(PrecoFinalPageViewModel.ValorAcréscimo), BindingMode.TwoWay);
            campoAcréscimo.Behaviors.Add(CriarAnimaçãoDoTotalAoSair());

            var botãoNavegar = new Button { Text = "Continuar" };
            botãoNavegar.SetBinding(Button.IsEnabledProperty, nameof(PrecoFinalPageViewModel.BotãoNavegarHabilitado));
            botãoNavegar.SetBinding(Button.CommandProperty, nameof(PrecoFinalPageViewModel.NavegarParaFinalizarAVendaCommand));
            botãoNavegar.SetBinding(Button.CommandParameterProperty, nameof(PrecoFinalPageViewModel.Carrinho));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        botãoFechar,
                        total,
                        PancakeViewDescontoPorcentagem,
                        PancakeViewDescontoReais,
                        campoAcréscimo,
                        botãoNavegar
                    }
                }
            };
        }

        // Ao sair de um campo, o total anima até o valor final da venda (AnimarValorTotal no code-behind).
        private static Prism.Behaviors.EventToCommandBehavior CriarAnimaçãoDoTotalAoSair()
        {
            var comportamento = new Prism.Behaviors.EventToCommandBehavior { EventName = "Unfocused" };
            comportamento.SetBinding(Prism.Behaviors.EventToCommandBehavior.CommandProperty, nameof(PrecoFinalPageViewModel.AnimarValorTotalCommand));
            return comportamento;
        }

        private static DataTrigger CriarTriggerValorInválido(string caminho)
        {
            var trigger = new DataTrigger(typeof(Entry))
            {
                Binding = new Binding(caminho),
                Value = true
            };
            // A DataTrigger applies the red color only while the bound value equals true, and
            // restores the previous color when it stops matching.
            trigger.Setters.Add(new Setter { Property = Entry.TextColorProperty, Value = Color.Red });
            return trigger;
        }
    }
}
