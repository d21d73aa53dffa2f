/*
 * A collapsible section made of a header button stacked above a content holder. Every bindable
 * property is created through Criar, whose change callback reruns Atualizar. Any property change
 * therefore restyles the button and shows or hides ItemContent according to IsOpen. Clicking the
 * button flips IsOpen and then raises OnClick, which AccordionRepeaterView uses to close the other
 * items.
 */
using Xamarin.Forms;

namespace Eldavo.RalveNix.Core.Controles.Accordion
{
    public class AccordionItemView : ContentView
    {
        public static readonly BindableProperty TextProperty = Criar<string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = Criar(nameof(TextColor), Color.Default);
        public static readonly BindableProperty ActiveTextColorProperty = Criar(nameof(ActiveTextColor), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = Criar<string>(nameof(FontFamily));
        public static readonly BindableProperty BorderProperty = Criar<double>(nameof(Border));
        public static readonly BindableProperty ActiveBorderColorProperty = Criar(nameof(ActiveBorderColor), Color.Default);
        public static readonly BindableProperty ButtonBackgroundColorProperty = Criar(nameof(ButtonBackgroundColor), Color.Default);
        public static readonly BindableProperty ButtonActiveBackgroundColorProperty = Criar(nameof(ButtonActiveBackgroundColor), Color.Default);
        public static readonly BindableProperty TextPositionProperty = Criar(nameof(TextPosition), TextPosition.Left);
        public static readonly BindableProperty RightImageProperty = Criar<string>(nameof(RightImage));
        public static readonly BindableProperty ActiveRightImageProperty = Criar<string>(nameof(ActiveRightImage));
        public static readonly BindableProperty ItemContentProperty = Criar<View>(nameof(ItemContent));
        public static readonly BindableProperty IsOpenProperty = Criar<bool>(nameof(IsOpen));

        private readonly Button _botão = new Button();
        /// <summary>
        /// The content starts hidden, matching IsOpen's default of false.
        /// </summary>
        private readonly ContentView _conteúdo = new ContentView { IsVisible = false };

        public event ClickEventHandler OnClick;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color ActiveTextColor { get => (Color)GetValue(ActiveTextColorProperty); set => SetValue(ActiveTextColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double Border { get => (double)GetValue(BorderProperty); set => SetValue(BorderProperty, value); }
        public Color ActiveBorderColor { get => (Color)GetValue(ActiveBorderColorProperty); set => SetValue(ActiveBorderColorProperty, value); }
        public Color ButtonBackgroundColor { get => (Color)GetValue(ButtonBackgroundColorProperty); set => SetValue(ButtonBackgroundColorProperty, value); }
        public Color ButtonActiveBackgroundColor { get => (Color)GetValue(ButtonActiveBackgroundColorProperty); set => SetValue(ButtonActiveBackgroundColorProperty, value); }
        public TextPosition TextPosition { get => (TextPosition)GetValue(TextPositionProperty); set => SetValue(TextPositionProperty, value); }
        public string RightImage { get => (string)GetValue(RightImageProperty); set => SetValue(RightImageProperty, value); }
        public string ActiveRightImage { get => (string)GetValue(ActiveRightImageProperty); set => SetValue(ActiveRightImageProperty, value); }
        public View ItemContent { get => (View)GetValue(ItemContentProperty); set => SetValue(ItemContentProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }

        public AccordionItemView()
        {
            _botão.Clicked += (s, e) =>
            {
                // IsOpen flips before OnClick is raised, so handlers see the new state.
                // AccordionRepeaterView relies on this when it checks e.Item.IsOpen.
                IsOpen = !IsOpen;
                OnClick?.Invoke(this, new AccordionItemClickEventArgs { Item = this });
            };
            Content = new StackLayout { Spacing = 0, Children = { _botão, _conteúdo } };
            // No property has changed yet at this point, so this call applies the default texts
            // and colours once.
            Atualizar();
        }

        /// <summary>
        /// Leaving padrão out gives default(T) as the default value: null for string and View, 0
        /// for double, false for bool.
        /// </summary>
        private static BindableProperty Criar<T>(string nome, T padrão = default) =>
            BindableProperty.Create(nome, typeof(T), typeof(AccordionItemView), padrão, propertyChanged: (b, o, n) => ((AccordionItemView)b).Atualizar());

        private void Atualizar()
        {
            if (_botão == null) return;
            _conteúdo.Content = ItemContent;
            _conteúdo.IsVisible = IsOpen;
            // The button shows Text, a space and the image string for the current state. With Text
            // "Cor", RightImage "+" and ActiveRightImage "-", it shows "Cor +" when closed and
            // "Cor -" when open; a null image leaves a trailing space.
            _botão.Text = Text + " " + (IsOpen ? ActiveRightImage : RightImage);
            _botão.TextColor = IsOpen ? ActiveTextColor : TextColor;
            _botão.FontFamily = FontFamily;
            _botão.BackgroundColor = IsOpen ? ButtonActiveBackgroundColor : ButtonBackgroundColor;
            // The border colour applies only while open, while BorderWidth on the next line
            // applies in both states.
            _botão.BorderColor = IsOpen ? ActiveBorderColor : Color.Default;
            _botão.BorderWidth = Border;
        }
    }
}
