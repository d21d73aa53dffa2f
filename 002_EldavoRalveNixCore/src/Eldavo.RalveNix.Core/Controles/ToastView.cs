/*
 * A black bar, hidden by default, with a message label and an optional button. Mostrar shows it
 * and starts a three-second timer that hides it again. The button appears only when
 * TextoBotãoToast is non-empty; a click runs BotãoToastCommand through the binding and hides the
 * toast.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles
{
    public class ToastView : ContentView
    {
        public static readonly BindableProperty TextoToastProperty = BindableProperty.Create(nameof(TextoToast), typeof(string), typeof(ToastView));
        /// <summary>
        /// The callback fires only when the text changes, so the button stays hidden, as the
        /// constructor sets it, until a non-empty text arrives.
        /// </summary>
        public static readonly BindableProperty TextoBotãoToastProperty = BindableProperty.Create(nameof(TextoBotãoToast), typeof(string), typeof(ToastView),
            propertyChanged: (b, o, n) => ((ToastView)b)._botão.IsVisible = !string.IsNullOrEmpty((string)n));
        public static readonly BindableProperty BotãoToastCommandProperty = BindableProperty.Create(nameof(BotãoToastCommand), typeof(ICommand), typeof(ToastView));

        private readonly Button _botão;

        public string TextoToast
        {
            get => (string)GetValue(TextoToastProperty);
            set => SetValue(TextoToastProperty, value);
        }

        public string TextoBotãoToast
        {
            get => (string)GetValue(TextoBotãoToastProperty);
            set => SetValue(TextoBotãoToastProperty, value);
        }

        public ICommand BotãoToastCommand
        {
            get => (ICommand)GetValue(BotãoToastCommandProperty);
            set => SetValue(BotãoToastCommandProperty, value);
        }

        public ToastView()
        {
            IsVisible = false;
            var texto = new Label { TextColor = Color.White };
            texto.SetBinding(Label.TextProperty, new Binding(nameof(TextoToast), source: this));
            _botão = new Button { IsVisible = false };
            _botão.SetBinding(Button.TextProperty, new Binding(nameof(TextoBotãoToast), source: this));
            _botão.SetBinding(Button.CommandProperty, new Binding(nameof(BotãoToastCommand), source: this));
            _botão.Clicked += (s, e) => IsVisible = false;
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.Black, Children = { texto, _botão } };
        }

        public Task Mostrar()
        {
            IsVisible = true;
            // Returning false makes the timer run once. Each call starts its own timer, so calls
            // at 0 s and 2 s both end at 3 s, when the first timer hides the toast.
            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
            {
                IsVisible = false;
                return false;
            });
            // Returns an already finished task, so awaiting it does not wait for the toast to
            // disappear.
            return Task.CompletedTask;
        }
    }
}
