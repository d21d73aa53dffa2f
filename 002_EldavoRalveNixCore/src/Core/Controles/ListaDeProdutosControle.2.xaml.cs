using Xamarin.Forms;
using System.Windows.Input;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosControle : ContentView
    {
        public static readonly BindableProperty FiltrarPorEstoqueCommandProperty =
            BindableProperty.Create(nameof(FiltrarPorEstoqueCommand),
                typeof(ICommand),
                typeof(ListaDeProdutosControle),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorFamíliaCommandProperty =
            BindableProperty.Create(nameof(FiltrarPorFamíliaCommand),
                typeof(ICommand),
                typeof(ListaDeProdutosControle),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorColeçãoCommandProperty =
            BindableProperty.Create(nameof(FiltrarPorColeçãoCommand),
                typeof(ICommand),
                typeof(ListaDeProdutosControle),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorMaisFiltrosCommandProperty =
           BindableProperty.Create(nameof(FiltrarPorMaisFiltrosCommand),
               typeof(ICommand),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty OrdenarProdutosCommandProperty =
           BindableProperty.Create(nameof(OrdenarProdutosCommand),
               typeof(ICommand),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ItemTappedCommandProperty =
           BindableProperty.Create(nameof(ItemTappedCommand),
               typeof(ICommand),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirFiltrosProperty =
           BindableProperty.Create(nameof(ExibirFiltros),
               typeof(bool),
               typeof(ListaDeProdutosControle),
               false, BindingMode.TwoWay);

        public static readonly BindableProperty MensagemListaVaziaProperty =
           BindableProperty.Create(nameof(MensagemListaVazia),
               typeof(string),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirMensagemListaVaziaProperty =
           BindableProperty.Create(nameof(ExibirMensagemListaVazia),
               typeof(bool),
               typeof(ListaDeProdutosControle),
               false, BindingMode.TwoWay);

        public static readonly BindableProperty TítuloHeaderProperty =
           BindableProperty.Create(nameof(TítuloHeader),
               typeof(string),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CatálogoSelecionadoProperty =
           BindableProperty.Create(nameof(CatálogoSelecionado),
               typeof(bool),
               typeof(ListaDeProdutosControle),
               false, BindingMode.TwoWay);

        public static readonly BindableProperty CatálogoCommandProperty =
           BindableProperty.Create(nameof(CatálogoCommand),
               typeof(ICommand),
               typeof(ListaDeProdutosControle),
               defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltroColeçãoSelecionadoProperty =
          BindableProperty.Create(nameof(FiltroColeçãoSelecionado),
              typeof(bool),
              typeof(ListaDeProdutosControle),
              false, BindingMode.TwoWay);

        public static readonly BindableProperty FiltroMaisFiltrosSelecionadoProperty =
          BindableProperty.Create(nameof(FiltroMaisFiltrosSelecionado),
              typeof(bool),
              typeof(ListaDeProdutosControle),
              false, BindingMode.TwoWay);

        public static readonly BindableProperty AbrirPesquisaCommandProperty =
         BindableProperty.Create(nameof(AbrirPesquisaCommand),
             typeof(ICommand),
             typeof(ListaDeProdutosControle),
             defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirTítuloHeaderProperty =
            BindableProperty.Create(nameof(ExibirTítuloHeader),
                typeof(bool),
                typeof(ListaDeProdutosControle),
                false, BindingMode.TwoWay);

        public static readonly BindableProperty ExibirDadosDoEstoqueProperty =
           BindableProperty.Create(nameof(ExibirDadosDoEstoque),
               typeof(bool),
               typeof(ListaDeProdutosControle),
               false, BindingMode.TwoWay);

        private DataTemplate CriarTemplateFiltroTipoProduto()
        {
            return new DataTemplate(() =>
            {
                var controle = new FiltroTipoProdutoControle();
                controle.SetBinding(FiltroTipoProdutoControle.FiltroSelecionadoCommandProperty,
                    new Binding("BindingContext.FiltroTipoProdutoSelecionadoCommand", source: catalogoView));
                return controle;
            });
        }
    }
}
