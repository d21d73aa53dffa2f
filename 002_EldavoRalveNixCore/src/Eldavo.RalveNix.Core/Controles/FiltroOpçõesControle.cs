/*
 * A tappable label for one filter option. Its text is rebuilt from the name, the selected flag and
 * the arrow flag whenever any of the three changes. A tap runs the bound command with a null
 * parameter.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class FiltroOpçõesControle : ContentView
    {
        /// <summary>
        /// The text is only refreshed from these change callbacks. A control whose three values all
        /// stay at their defaults keeps an empty label, because setting a value equal to the
        /// current one raises no change.
        /// </summary>
        public static readonly BindableProperty NomeDoFiltroProperty = BindableProperty.Create(nameof(NomeDoFiltro), typeof(string), typeof(FiltroOpçõesControle),
            propertyChanged: (b, o, n) => ((FiltroOpçõesControle)b).AtualizarTexto());
        public static readonly BindableProperty SelecionadoProperty = BindableProperty.Create(nameof(Selecionado), typeof(bool), typeof(FiltroOpçõesControle), false,
            propertyChanged: (b, o, n) => ((FiltroOpçõesControle)b).AtualizarTexto());
        public static readonly BindableProperty EscondeSetaProperty = BindableProperty.Create(nameof(EscondeSeta), typeof(bool), typeof(FiltroOpçõesControle), false,
            propertyChanged: (b, o, n) => ((FiltroOpçõesControle)b).AtualizarTexto());
        public static readonly BindableProperty AlteraçãoSelecionadoCommandProperty = BindableProperty.Create(nameof(AlteraçãoSelecionadoCommand), typeof(ICommand), typeof(FiltroOpçõesControle));

        private readonly Label _texto;

        public string NomeDoFiltro
        {
            get => (string)GetValue(NomeDoFiltroProperty);
            set => SetValue(NomeDoFiltroProperty, value);
        }

        public bool Selecionado
        {
            get => (bool)GetValue(SelecionadoProperty);
            set => SetValue(SelecionadoProperty, value);
        }

        public bool EscondeSeta
        {
            get => (bool)GetValue(EscondeSetaProperty);
            set => SetValue(EscondeSetaProperty, value);
        }

        public ICommand AlteraçãoSelecionadoCommand
        {
            get => (ICommand)GetValue(AlteraçãoSelecionadoCommandProperty);
            set => SetValue(AlteraçãoSelecionadoCommandProperty, value);
        }

        /// <summary>
        /// The command is checked with CanExecute(null) before running. A missing or disabled
        /// command makes the tap do nothing.
        /// </summary>
        public FiltroOpçõesControle()
        {
            _texto = new Label();
            var toque = new TapGestureRecognizer();
            toque.Tapped += (s, e) =>
            {
                if (AlteraçãoSelecionadoCommand?.CanExecute(null) == true)
                    AlteraçãoSelecionadoCommand.Execute(null);
            };
            _texto.GestureRecognizers.Add(toque);
            Content = _texto;
        }

        private void AtualizarTexto()
        {
            // Example: Selecionado true, NomeDoFiltro "Estoque", EscondeSeta false gives "[x]
            // Estoque ▾" in bold. A null name concatenates as empty text.
            _texto.Text = (Selecionado ? "[x] " : "") + NomeDoFiltro + (EscondeSeta ? "" : " ▾");
            _texto.FontAttributes = Selecionado ? FontAttributes.Bold : FontAttributes.None;
        }
    }
}
