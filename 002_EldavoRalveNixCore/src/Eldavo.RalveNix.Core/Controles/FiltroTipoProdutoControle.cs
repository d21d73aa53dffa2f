/*
 * One tappable product-type filter, showing its view model's name and marked when selected. A tap
 * sends the view model's Chave to the command supplied by the enclosing list.
 */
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
                // The command receives filtro.Chave, not the view model itself. A binding context
                // of any other type makes taps do nothing.
                if (BindingContext is FiltroTipoProdutoViewModel filtro && FiltroSelecionadoCommand?.CanExecute(filtro.Chave) == true)
                    FiltroSelecionadoCommand.Execute(filtro.Chave);
            };
            nome.GestureRecognizers.Add(toque);
            Content = nome;
        }

        private FiltroTipoProdutoViewModel _filtroAtual;

        // O nome, marcado quando o filtro está selecionado, como em FiltroOpçõesControle.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The handler is detached from the previous view model so that a later change there no
            // longer rewrites this label.
            if (_filtroAtual != null) _filtroAtual.PropertyChanged -= Atualizar;
            _filtroAtual = BindingContext as FiltroTipoProdutoViewModel;
            if (_filtroAtual == null) return;
            _filtroAtual.PropertyChanged += Atualizar;
            // Draws the label at once, without waiting for a first PropertyChanged.
            Atualizar(_filtroAtual, null);
        }

        /// <summary>
        /// Any property change redraws the whole text. Example: FiltroSelecionado true and Nome
        /// "Anéis" give "[x] Anéis".
        /// </summary>
        private void Atualizar(object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
            ((Label)Content).Text = (_filtroAtual.FiltroSelecionado ? "[x] " : "") + _filtroAtual.Nome;
    }
}
