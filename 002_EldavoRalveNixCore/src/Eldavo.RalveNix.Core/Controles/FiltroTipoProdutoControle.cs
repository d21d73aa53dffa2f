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
            nome.SetBinding(Label.TextProperty, nameof(FiltroTipoProdutoViewModel.Nome));
            var toque = new TapGestureRecognizer();
            toque.Tapped += (s, e) =>
            {
                if (BindingContext is FiltroTipoProdutoViewModel filtro && FiltroSelecionadoCommand?.CanExecute(filtro.Chave) == true)
                    FiltroSelecionadoCommand.Execute(filtro.Chave);
            };
            nome.GestureRecognizers.Add(toque);
            var selecionado = new DataTrigger(typeof(Label)) { Binding = new Binding(nameof(FiltroTipoProdutoViewModel.FiltroSelecionado)), Value = true };
            selecionado.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            nome.Triggers.Add(selecionado);
            Content = nome;
        }
    }
}
