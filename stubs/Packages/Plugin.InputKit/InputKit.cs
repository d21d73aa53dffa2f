// Stand-in for Plugin.InputKit (not served here): RadioButton, RadioButtonGroupView and CheckBox as StackLayouts whose
// inner Label shows the mark and the text ("(x) text", "[x] text"); a tap anywhere on the control is its own tap
// (radio: checks it and unchecks the others of its group; check box: toggles). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Plugin.InputKit.Shared.Controls
{
    /// <summary>
    /// Only the mark in each label shows state: Color, CircleColor, BorderColor, ValidationColor,
    /// Type and IconGeometry are stored but read by nothing here, where InputKit uses them to paint
    /// the circle or box and its check shape.
    /// </summary>
    public static class PredefinedShapes
    {
        public static readonly string Check = "M 2 12 L 9 19 L 22 5";
    }

    public class RadioButton : StackLayout
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButton), "",
            propertyChanged: (b, o, n) => ((RadioButton)b).UpdateLabel());
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButton), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButton)b).UpdateLabel());
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(object), typeof(RadioButton), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(RadioButton), Color.Default,
            propertyChanged: (b, o, n) => ((RadioButton)b)._label.TextColor = (Color)n);
        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(RadioButton), 14d,
            propertyChanged: (b, o, n) => ((RadioButton)b)._label.FontSize = (double)n);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(RadioButton), Color.Default);
        public static readonly BindableProperty CircleColorProperty = BindableProperty.Create(nameof(CircleColor), typeof(Color), typeof(RadioButton), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color CircleColor { get => (Color)GetValue(CircleColorProperty); set => SetValue(CircleColorProperty, value); }

        readonly Label _label = new Label();

        public RadioButton()
        {
            Orientation = StackOrientation.Horizontal;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnTapped();
            GestureRecognizers.Add(tap);
            Children.Add(_label);
            UpdateLabel();
        }

        void UpdateLabel() => _label.Text = (IsChecked ? "(x) " : "( ) ") + Text;

        void OnTapped()
        {
            if (!IsEnabled) return;
            IsChecked = true;
            InputKitTree.Ancestor<RadioButtonGroupView>(this)?.Select(this);
        }
    }

    // Groups the radio buttons inside it (at any depth): one checked at a time, SelectedIndex/SelectedItem follow it.
    public class RadioButtonGroupView : StackLayout
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadioButtonGroupView), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((RadioButtonGroupView)b).OnSelectedIndexChanged((int)n));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadioButtonGroupView), null, BindingMode.TwoWay);

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        bool _selecting;

        List<RadioButton> RadioButtons => InputKitTree.Descendants(this).OfType<RadioButton>().ToList();

        internal void Select(RadioButton selected)
        {
            var radios = RadioButtons;
            _selecting = true;
            try
            {
                foreach (var radio in radios)
                    if (radio != selected && radio.IsChecked) radio.IsChecked = false;
                SelectedIndex = radios.IndexOf(selected);
                SelectedItem = selected.Value;
            }
            finally { _selecting = false; }
        }

        void OnSelectedIndexChanged(int index)
        {
            if (_selecting) return;
            var radios = RadioButtons;
            if (index < 0 || index >= radios.Count) return;
            radios[index].IsChecked = true;
            Select(radios[index]);
        }
    }

    /// <summary>
    /// Raises no CheckChanged event, unlike InputKit, so a change is seen only through IsChecked
    /// and its two-way binding.
    /// </summary>
    public class CheckBox : StackLayout
    {
        public enum CheckType { Box, Check, Cross, Star, Material, Filled, Custom }

        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox), "",
            propertyChanged: (b, o, n) => ((CheckBox)b).UpdateLabel());
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CheckBox)b).UpdateLabel());
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(CheckBox), Color.Default,
            propertyChanged: (b, o, n) => ((CheckBox)b)._label.TextColor = (Color)n);
        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(nameof(TextFontSize), typeof(double), typeof(CheckBox), 14d,
            propertyChanged: (b, o, n) => ((CheckBox)b)._label.FontSize = (double)n);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox), Color.Default);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CheckBox), Color.Default);
        public static readonly BindableProperty ValidationColorProperty = BindableProperty.Create(nameof(ValidationColor), typeof(Color), typeof(CheckBox), Color.Default);
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(CheckType), typeof(CheckBox), CheckType.Box);
        public static readonly BindableProperty IconGeometryProperty = BindableProperty.Create(nameof(IconGeometry), typeof(string), typeof(CheckBox), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double TextFontSize { get => (double)GetValue(TextFontSizeProperty); set => SetValue(TextFontSizeProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public Color ValidationColor { get => (Color)GetValue(ValidationColorProperty); set => SetValue(ValidationColorProperty, value); }
        public CheckType Type { get => (CheckType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
        public string IconGeometry { get => (string)GetValue(IconGeometryProperty); set => SetValue(IconGeometryProperty, value); }

        readonly Label _label = new Label();

        public CheckBox()
        {
            Orientation = StackOrientation.Horizontal;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => { if (IsEnabled) IsChecked = !IsChecked; };
            GestureRecognizers.Add(tap);
            Children.Add(_label);
            UpdateLabel();
        }

        void UpdateLabel() => _label.Text = (IsChecked ? "[x] " : "[ ] ") + Text;
    }

    static class InputKitTree
    {
        internal static T Ancestor<T>(Element element) where T : Element
        {
            for (var e = element?.Parent; e != null; e = e.Parent)
                if (e is T found) return found;
            return null;
        }

        internal static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }
    }
}
