/*
 * A dropdown-style view whose XAML parts are driven by four bindable properties: the placeholder
 * and nome labels and a gesture recognizer. Each property change goes through OnPropertyChanged.
 * That handler copies Placeholder into the placeholder label and hands Command to the gesture.
 * When SelectedItem or ItemDisplayName changes, it refreshes the shown text. The refresh leaves
 * exactly one label visible. The item's name is read by reflection from the property named by
 * ItemDisplayName, with ToString as the fallback.
 */
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropdownControle : ContentView
    {
        public DropdownControle()
        {
            InitializeComponent();
            // The handler only reacts to changes, so the default placeholder text has to be copied
            // in by hand once InitializeComponent has created the label.
            placeholder.Text = Placeholder;
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(DropdownControle), defaultValue: "Selecione um", defaultBindingMode: BindingMode.TwoWay);
        public string Placeholder
        {
            get => GetValue(PlaceholderProperty) as string;
            set
            {
                if (Equals(Placeholder, value))
                    return;
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged(nameof(Placeholder));
            }
        }
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DropdownControle), defaultBindingMode: BindingMode.TwoWay);
        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                    return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        public static readonly BindableProperty ItemDisplayNameProperty = BindableProperty.Create(nameof(ItemDisplayName), typeof(string), typeof(DropdownControle), defaultBindingMode: BindingMode.TwoWay);
        public string ItemDisplayName
        {
            get => GetValue(ItemDisplayNameProperty) as string;
            set
            {
                if (Equals(ItemDisplayName, value))
                    return;
                SetValue(ItemDisplayNameProperty, value);
                OnPropertyChanged(nameof(ItemDisplayName));
            }
        }
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(DropdownControle), defaultBindingMode: BindingMode.TwoWay);
        public ICommand Command
        {
            get => GetValue(CommandProperty) as ICommand;
            set
            {
                if(Equals(Command, value))
                    return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        /// <summary>
        /// A null selection shows the placeholder and hides nome. Any other selection shows nome
        /// with the item's text and hides the placeholder.
        /// </summary>
        private void AtualizarSeleção()
        {
            nome.Text = ObterTextoDeExibição(SelectedItem);
            if (SelectedItem != null)
            {
                placeholder.IsVisible = false;
                nome.IsVisible = true;
            }
            else
            {
                placeholder.IsVisible = true;
                nome.IsVisible = false;
            }
        }

        /// <summary>
        /// If ItemDisplayName names a string property of the selected item's type, that property's
        /// value is returned. A null ItemDisplayName, or a name that matches no public property,
        /// gives item.ToString(). A matching property of a non-string type gives null. No selection
        /// gives an empty string.
        /// </summary>
        private string ObterTextoDeExibição(object item)
        {
            if (SelectedItem == null)
                return "";
            if (ItemDisplayName == null)
                return item.ToString();
            var p = SelectedItem.GetType().GetTypeInfo().GetProperty(ItemDisplayName);
            if (p == null)
                return item.ToString();
            return p.GetValue(SelectedItem) as string;
        }
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]  string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == PlaceholderProperty.PropertyName)
            {
                placeholder.Text = Placeholder;
            }
            if (propertyName == CommandProperty.PropertyName)
            {
                gesture.Command = Command;
            }
            // Either change can alter the displayed text, so both trigger the refresh.
            if (propertyName == SelectedItemProperty.PropertyName || propertyName == ItemDisplayNameProperty.PropertyName)
            {
                AtualizarSeleção();
            }
        }
    }
}
