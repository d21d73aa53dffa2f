using Eldavo.RalveNix.Core.Helpers;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    public partial class ListaDeProdutosFiltrosCollectionControle : ContentView
    {
        public static readonly BindableProperty FiltrarPorStatusCommandProperty = BindableProperty.Create(propertyName: nameof(FiltrarPorStatusCommand), returnType: typeof(ICommand), declaringType: typeof(ListaDeProdutosControle), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorEstoqueCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorEstoqueCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorFamíliaCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorFamíliaCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorColeçãoCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorColeçãoCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltrarPorMaisFiltrosCommandProperty = BindableProperty.Create(
       propertyName: nameof(FiltrarPorMaisFiltrosCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty OrdenarProdutosCommandProperty = BindableProperty.Create(
       propertyName: nameof(OrdenarProdutosCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirFiltrosProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltros),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirFiltroEstoqueProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltroPorEstoque),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirFiltroOrdenacaoProperty = BindableProperty.Create(
       propertyName: nameof(ExibirFiltroPorOrdenacao),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty MensagemListaVaziaProperty = BindableProperty.Create(
       propertyName: nameof(MensagemListaVazia),
       returnType: typeof(string),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirMensagemListaVaziaProperty = BindableProperty.Create(
       propertyName: nameof(ExibirMensagemListaVazia),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty TítuloHeaderProperty = BindableProperty.Create(
       propertyName: nameof(TítuloHeader),
       returnType: typeof(string),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CatálogoSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(CatálogoSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty CatálogoCommandProperty = BindableProperty.Create(
       propertyName: nameof(CatálogoCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltroColeçãoSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(FiltroColeçãoSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty FiltroMaisFiltrosSelecionadoProperty = BindableProperty.Create(
       propertyName: nameof(FiltroMaisFiltrosSelecionado),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty AbrirPesquisaCommandProperty = BindableProperty.Create(
       propertyName: nameof(AbrirPesquisaCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirTítuloHeaderProperty = BindableProperty.Create(
       propertyName: nameof(ExibirTítuloHeader),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ExibirDadosDoEstoqueProperty = BindableProperty.Create(
       propertyName: nameof(ExibirDadosDoEstoque),
       returnType: typeof(bool),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: false,
       defaultBindingMode: BindingMode.TwoWay);
        
        public static readonly BindableProperty SelectionChangedCommandProperty = BindableProperty.Create(
       propertyName: nameof(SelectionChangedCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty RemainingItemsThresholdReachedCommandProperty = BindableProperty.Create(
       propertyName: nameof(RemainingItemsThresholdReachedCommand),
       returnType: typeof(ICommand),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: null,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ItensRestantesScrollProperty = BindableProperty.Create(
       propertyName: nameof(ItensRestantesScroll),
       returnType: typeof(int),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: 6,
       defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ColunasLayoutProperty = BindableProperty.Create(
       propertyName: nameof(ColunasLayout),
       returnType: typeof(int),
       declaringType: typeof(ListaDeProdutosCollectionControle),
       defaultValue: 2,
       defaultBindingMode: BindingMode.TwoWay);
    }
}
