using System.Windows.Input;
using Xamarin.Forms;

using Eldavo.RalveNix.Core.ViewModels;

namespace Eldavo.RalveNix.Core.Controles
{
    public class FiltroTipoProdutoControle : ContentView
    {
        public static readonly BindableProperty FiltroSelecionadoCommandProperty = BindableProperty.Create(nameof(FiltroSelecionadoCommand), typeof(ICommand), typeof(FiltroTipoProdutoControle));

        public ICommand FiltroSelecionadoCommand
        {
            get => (ICommand)GetValue(FiltroSelecionadoCommandProperty);
            set => SetValue(FiltroSelecionadoCommandProperty, value);
        }

        public FiltroTipoProdutoControle()
        {
            var nome = new Label();
            var toque = new TapGestureRecognizer();
            toque.Tapped += (s, e) =>
            {
                if (BindingContext is FiltroTipoProdutoViewModel filtro && FiltroSelecionadoCommand?.CanExecute(filtro.Chave) == true)
                    FiltroSelecionadoCommand.Execute(filtro.Chave);
            };
            nome.GestureRecognizers.Add(toque);
            Content = nome;
        }

        private FiltroTipoProdutoViewModel _filtroAtual;
        private System.ComponentModel.PropertyChangedEventHandler _manipuladorAtual;

        // O nome, marcado quando o filtro está selecionado, como em FiltroOpçõesControle.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (_filtroAtual != null) _filtroAtual.PropertyChanged -= _manipuladorAtual;
            _filtroAtual = null;
            if (!(BindingContext is FiltroTipoProdutoViewModel filtro)) return;
            void Atualizar() => ((Label)Content).Text = (filtro.FiltroSelecionado ? "[x] " : "") + filtro.Nome;
            _manipuladorAtual = (s, e) => Atualizar();
            filtro.PropertyChanged += _manipuladorAtual;
            _filtroAtual = filtro;
            Atualizar();
        }
    }
}
