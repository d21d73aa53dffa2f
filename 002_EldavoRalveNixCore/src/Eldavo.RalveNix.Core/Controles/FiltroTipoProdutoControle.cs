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

        // O nome, marcado quando o filtro está selecionado, como em FiltroOpçõesControle.
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (!(BindingContext is FiltroTipoProdutoViewModel filtro)) return;
            void Atualizar() => ((Label)Content).Text = (filtro.FiltroSelecionado ? "[x] " : "") + filtro.Nome;
            filtro.PropertyChanged += (s, e) => Atualizar();
            Atualizar();
        }
    }
}
