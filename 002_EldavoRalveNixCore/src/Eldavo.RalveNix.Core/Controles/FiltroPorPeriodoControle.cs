/*
 * Two date pickers for a start and end date. The control writes the chosen dates back to its own
 * properties, which bind two-way by default, and then runs the filter command. Only a date picked
 * in the control triggers filtering.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class FiltroPorPeriodoControle : ContentView
    {
        /// <summary>
        /// Both dates default to the day the property is created and bind TwoWay by default, so a
        /// date picked here reaches the bound view model without an explicit mode.
        /// </summary>
        public static readonly BindableProperty DataInicioPeríodoFiltroProperty = BindableProperty.Create(nameof(DataInicioPeríodoFiltro), typeof(DateTime), typeof(FiltroPorPeriodoControle), DateTime.Today, BindingMode.TwoWay);
        public static readonly BindableProperty DataFimPeríodoFiltroProperty = BindableProperty.Create(nameof(DataFimPeríodoFiltro), typeof(DateTime), typeof(FiltroPorPeriodoControle), DateTime.Today, BindingMode.TwoWay);
        public static readonly BindableProperty FiltrarRegistrosCommandProperty = BindableProperty.Create(nameof(FiltrarRegistrosCommand), typeof(ICommand), typeof(FiltroPorPeriodoControle));

        public DateTime DataInicioPeríodoFiltro
        {
            get => (DateTime)GetValue(DataInicioPeríodoFiltroProperty);
            set => SetValue(DataInicioPeríodoFiltroProperty, value);
        }

        public DateTime DataFimPeríodoFiltro
        {
            get => (DateTime)GetValue(DataFimPeríodoFiltroProperty);
            set => SetValue(DataFimPeríodoFiltroProperty, value);
        }

        public ICommand FiltrarRegistrosCommand
        {
            get => (ICommand)GetValue(FiltrarRegistrosCommandProperty);
            set => SetValue(FiltrarRegistrosCommandProperty, value);
        }

        public FiltroPorPeriodoControle()
        {
            var início = new DatePicker { Format = "dd/MM/yyyy" };
            // The picker binds one way from the property. The picked date returns only through the
            // DateSelected handlers, which keeps writing and filtering in one place.
            início.SetBinding(DatePicker.DateProperty, new Binding(nameof(DataInicioPeríodoFiltro), BindingMode.OneWay, source: this));
            var fim = new DatePicker { Format = "dd/MM/yyyy" };
            fim.SetBinding(DatePicker.DateProperty, new Binding(nameof(DataFimPeríodoFiltro), BindingMode.OneWay, source: this));
            // Só a data escolhida na tela filtra; a que o view model põe ao abrir a página não (ele mesmo carrega a lista).
            início.DateSelected += (s, e) => { if (e.NewDate != DataInicioPeríodoFiltro) { DataInicioPeríodoFiltro = e.NewDate; Filtrar(); } };
            // When the view model sets a date, the binding moves the picker and DateSelected fires
            // with that same date. The equality check then skips Filtrar, so only a real user
            // change runs the command.
            fim.DateSelected += (s, e) => { if (e.NewDate != DataFimPeríodoFiltro) { DataFimPeríodoFiltro = e.NewDate; Filtrar(); } };

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { new Label { Text = "De" }, início, new Label { Text = "até" }, fim }
            };
        }

        /// <summary>
        /// The command runs with a null parameter. It must read both dates from the bound
        /// properties, which are already updated before this call.
        /// </summary>
        private void Filtrar()
        {
            if (FiltrarRegistrosCommand?.CanExecute(null) == true)
                FiltrarRegistrosCommand.Execute(null);
        }
    }
}
