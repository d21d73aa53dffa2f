/*
 * A reusable menu entry that shows an icon label and an item label and runs a command when its tap
 * gesture fires. Each bindable property has a CLR wrapper whose setter returns early on an equal
 * value, otherwise stores it with SetValue and raises a change notification. The OnPropertyChanged
 * override copies each new value onto the named child elements Icon, Item and Gesture, and swaps
 * their styles when Selected changes.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Eldavo.RalveNix.Core.Controles
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuControle : ContentView
    {
        /// <summary>
        /// The registered names must match the CLR property names, because the override compares
        /// them with the CallerMemberName value supplied by the setters.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(MenuControle), default(ICommand));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(MenuControle), default(object));
        public static readonly BindableProperty IconLabelProperty = BindableProperty.Create("IconLabel", typeof(string), typeof(MenuControle), default(string));
        public static readonly BindableProperty ItemLabelProperty = BindableProperty.Create("ItemLabel", typeof(string), typeof(MenuControle), default(string));
        /// <summary>
        /// The default is false, so setting Selected to false first is a no-op and the markup's
        /// initial styles stay until it becomes true.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create("Selected", typeof(bool), typeof(MenuControle), false);

        public MenuControle()
        {
            // This creates Icon, Item and Gesture, which the override dereferences, so it must run
            // before any property change reaches it.
            InitializeComponent();
        }

        public string IconLabel
        {
            get => GetValue(IconLabelProperty) as string;
            set
            {
                // Skipping equal values avoids a redundant store and notification; assigning
                // "Home" twice updates Icon.Text only once.
                if (string.Equals(IconLabel, value)) return;

                SetValue(IconLabelProperty, value);

                OnPropertyChanged();
            }
        }

        public string ItemLabel
        {
            get => GetValue(ItemLabelProperty) as string;
            set
            {
                if (string.Equals(ItemLabel, value)) return;

                SetValue(ItemLabelProperty, value);

                OnPropertyChanged();
            }
        }

        public ICommand Command
        {
            get => GetValue(CommandProperty) as ICommand;
            set
            {
                // object.Equals treats two nulls as equal and otherwise defers to the command's
                // own Equals.
                if (object.Equals(Command, value)) return;

                SetValue(CommandProperty, value);

                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (object.Equals(CommandParameter, value)) return;

                SetValue(CommandParameterProperty, value);

                OnPropertyChanged();
            }
        }

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set
            {
                if (Selected == value) return;

                SetValue(SelectedProperty, value);

                OnPropertyChanged();
            }
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IconLabelProperty.PropertyName)
                Icon.Text = IconLabel;

            if (propertyName == ItemLabelProperty.PropertyName)
                Item.Text = ItemLabel;

            if (propertyName == CommandProperty.PropertyName)
                Gesture.Command = Command;

            if (propertyName == CommandParameterProperty.PropertyName)
                Gesture.CommandParameter = CommandParameter;

            // Both labels switch together between the selected and unselected style pairs, so they
            // stay visually consistent.
            if (propertyName == SelectedProperty.PropertyName)
            {
                if (Selected)
                {
                    Item.Style = ItemMenuSelecionadoStyle;
                    Icon.Style = IconeSelecionadoStyle;
                }
                else
                {
                    Item.Style = ItemMenuStyle;
                    Icon.Style = IconeStyle;
                }
            }
        }
    }
}
