// Stand-in for Xamarin.Forms (not served here): the controls the app shows (labels with formatted text, buttons,
// entries, search bars, switches, check boxes, pickers, images, web views, gestures, toolbar items). The Send*
// methods are what a tap or typing on a phone triggers; the console screen calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [ContentProperty("Text")]
    public partial class Label : View
    {
        public static readonly BindableProperty TextProperty = BP.Of<Label, string>(nameof(Text));
        public static readonly BindableProperty FormattedTextProperty = BP.Of<Label, FormattedString>(nameof(FormattedText), null, changed: (b, o, n) =>
        {
            var l = (Label)b; l.RemoveChild(o as Element); l.AddChild(n as Element); // shown instead of Text when set
        });
        public static readonly BindableProperty TextColorProperty = BP.Of<Label, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Of<Label, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<Label, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = BP.Of<Label, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty FontProperty = BP.Of<Label, Font>(nameof(Font), default(Font), changed: (b, o, n) =>
        {
            var f = (Font)n; var l = (Label)b;
            if (f.FontSize > 0) l.FontSize = f.FontSize; if (f.FontFamily != null) l.FontFamily = f.FontFamily; l.FontAttributes = f.FontAttributes;
        });
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BP.Of<Label, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BP.Of<Label, TextAlignment>(nameof(VerticalTextAlignment));
        public static readonly BindableProperty LineBreakModeProperty = BP.Of<Label, LineBreakMode>(nameof(LineBreakMode), LineBreakMode.WordWrap);
        public static readonly BindableProperty TextDecorationsProperty = BP.Of<Label, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty PaddingProperty = BP.Of<Label, Thickness>(nameof(Padding));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public FormattedString FormattedText { get => (FormattedString)GetValue(FormattedTextProperty); set => SetValue(FormattedTextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public Font Font { get => (Font)GetValue(FontProperty); set => SetValue(FontProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
        public LineBreakMode LineBreakMode { get => (LineBreakMode)GetValue(LineBreakModeProperty); set => SetValue(LineBreakModeProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Spans")]
    public partial class FormattedString : Element
    {
        public FormattedString() { Spans = new ChildList<Span>(this); }
        public IList<Span> Spans { get; }
        public override string ToString() => string.Concat(Spans.Select(s => s.Text));
        public static implicit operator FormattedString(string text) => new FormattedString { Spans = { new Span { Text = text } } };
        public static explicit operator string(FormattedString formatted) => formatted?.ToString();
    }

    public partial class GestureElement : Element
    {
        public GestureElement() { GestureRecognizers = new ChildList<IGestureRecognizer>(this); }
        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }

    [ContentProperty("Text")]
    public partial class Span : GestureElement
    {
        public static readonly BindableProperty TextProperty = BP.Of<Span, string>(nameof(Text), "");
        public static readonly BindableProperty TextColorProperty = BP.Of<Span, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty BackgroundColorProperty = BP.Of<Span, Color>(nameof(BackgroundColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Of<Span, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<Span, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = BP.Of<Span, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty TextDecorationsProperty = BP.Of<Span, TextDecorations>(nameof(TextDecorations));
        public static readonly BindableProperty StyleProperty = BP.Of<Span, Style>(nameof(Style), null, changed: (b, o, n) => { (o as Style)?.UnApply(b); (n as Style)?.Apply(b); });

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextDecorations TextDecorations { get => (TextDecorations)GetValue(TextDecorationsProperty); set => SetValue(TextDecorationsProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
    }

    internal static class Owned
    {
        // For properties whose value is an element of its own (image sources): it becomes a child, so it inherits the BindingContext.
        public static readonly BindableProperty.BindingPropertyChangedDelegate Child = (b, o, n) => { var e = (Element)b; e.RemoveChild(o as Element); e.AddChild(n as Element); };
    }

    // Disables its owner while the bound command cannot execute (as Xamarin.Forms does for Button, MenuItem, SearchBar…).
    internal sealed class CommandGuard
    {
        readonly BindableObject _owner; ICommand _cmd; readonly Func<object> _param;
        public CommandGuard(BindableObject owner, Func<object> param) { _owner = owner; _param = param; }
        public void Set(ICommand cmd)
        {
            if (_cmd != null) _cmd.CanExecuteChanged -= Changed;
            _cmd = cmd;
            if (cmd != null) cmd.CanExecuteChanged += Changed;
            Update();
        }
        void Changed(object s, EventArgs e) => Device.RunOnMain(Update);
        public void Update()
        {
            var p = _owner is VisualElement ? VisualElement.IsEnabledProperty : MenuItem.IsEnabledProperty;
            if (_cmd != null && !_cmd.CanExecute(_param())) _owner.SetLayer(p, false, 2, this);
            else _owner.SetLayer(p, null, 3, this);
        }
        public void Run() { if (_cmd != null && _cmd.CanExecute(_param())) _cmd.Execute(_param()); }
    }

    public partial class Button : View
    {
        public static readonly BindableProperty TextProperty = BP.Of<Button, string>(nameof(Text));
        public static readonly BindableProperty TextColorProperty = BP.Of<Button, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Of<Button, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<Button, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = BP.Of<Button, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty CommandProperty = BP.Of<Button, ICommand>(nameof(Command), null, changed: (b, o, n) => ((Button)b)._guard.Set((ICommand)n));
        public static readonly BindableProperty CommandParameterProperty = BP.Of<Button, object>(nameof(CommandParameter), null, changed: (b, o, n) => ((Button)b)._guard.Update());
        public static readonly BindableProperty CornerRadiusProperty = BP.Of<Button, int>(nameof(CornerRadius), -1);
        public static readonly BindableProperty BorderColorProperty = BP.Of<Button, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BP.Of<Button, double>(nameof(BorderWidth), -1d);
        public static readonly BindableProperty PaddingProperty = BP.Of<Button, Thickness>(nameof(Padding));
        public static readonly BindableProperty ImageSourceProperty = BP.Of<Button, ImageSource>(nameof(ImageSource), null, changed: Owned.Child);

        readonly CommandGuard _guard;
        public Button() { _guard = new CommandGuard(this, () => CommandParameter); }

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        public event EventHandler Clicked;

        // A tap: runs the command (when it can execute) and raises Clicked.
        public void SendClicked()
        {
            if (!IsEnabled) return;
            _guard.Run();
            Clicked?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class ImageButton : View
    {
        public static readonly BindableProperty SourceProperty = BP.Of<ImageButton, ImageSource>(nameof(Source), null, changed: Owned.Child);
        public static readonly BindableProperty AspectProperty = BP.Of<ImageButton, Aspect>(nameof(Aspect));
        public static readonly BindableProperty BorderColorProperty = BP.Of<ImageButton, Color>(nameof(BorderColor), Color.Default);
        public static readonly BindableProperty BorderWidthProperty = BP.Of<ImageButton, double>(nameof(BorderWidth), -1d);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        public double BorderWidth { get => (double)GetValue(BorderWidthProperty); set => SetValue(BorderWidthProperty, value); }
    }

    public partial class InputView : View
    {
        public static readonly BindableProperty TextProperty = BP.Of<InputView, string>(nameof(Text), null, BindingMode.TwoWay,
            (b, o, n) => ((InputView)b).TextChanged?.Invoke(b, new TextChangedEventArgs((string)o, (string)n)));
        public static readonly BindableProperty KeyboardProperty = BP.Of<InputView, Keyboard>(nameof(Keyboard), Keyboard.Default);
        public static readonly BindableProperty PlaceholderProperty = BP.Of<InputView, string>(nameof(Placeholder));
        public static readonly BindableProperty PlaceholderColorProperty = BP.Of<InputView, Color>(nameof(PlaceholderColor), Color.Default);
        public static readonly BindableProperty TextColorProperty = BP.Of<InputView, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty IsSpellCheckEnabledProperty = BP.Of<InputView, bool>(nameof(IsSpellCheckEnabled), true);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color PlaceholderColor { get => (Color)GetValue(PlaceholderColorProperty); set => SetValue(PlaceholderColorProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public bool IsSpellCheckEnabled { get => (bool)GetValue(IsSpellCheckEnabledProperty); set => SetValue(IsSpellCheckEnabledProperty, value); }
        public event EventHandler<TextChangedEventArgs> TextChanged;
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string OldTextValue { get; }
        public string NewTextValue { get; }
    }

    public partial class Entry : InputView
    {
        public static readonly BindableProperty FontSizeProperty = BP.Of<Entry, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<Entry, string>(nameof(FontFamily));
        public static readonly BindableProperty FontAttributesProperty = BP.Of<Entry, FontAttributes>(nameof(FontAttributes));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BP.Of<Entry, TextAlignment>(nameof(HorizontalTextAlignment));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BP.Of<Entry, TextAlignment>(nameof(VerticalTextAlignment), TextAlignment.Center);

        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }

        /// <summary>
        /// Completed is the only thing the done key triggers in this stub. The Xamarin.Forms Entry
        /// also runs ReturnCommand with ReturnCommandParameter when it can execute, and this stub
        /// defines neither of those properties.
        /// </summary>
        public event EventHandler Completed;

        // The "done" key.
        public void SendCompleted() { if (IsEnabled) Completed?.Invoke(this, EventArgs.Empty); }
    }

    public partial class SearchBar : InputView
    {
        public static readonly BindableProperty SearchCommandProperty = BP.Of<SearchBar, ICommand>(nameof(SearchCommand));
        public static readonly BindableProperty CancelButtonColorProperty = BP.Of<SearchBar, Color>(nameof(CancelButtonColor), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<SearchBar, string>(nameof(FontFamily));
        public static readonly BindableProperty FontSizeProperty = BP.Of<SearchBar, double>(nameof(FontSize), 14d);

        public ICommand SearchCommand { get => (ICommand)GetValue(SearchCommandProperty); set => SetValue(SearchCommandProperty, value); }
        public Color CancelButtonColor { get => (Color)GetValue(CancelButtonColorProperty); set => SetValue(CancelButtonColorProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }


        // The search key: runs SearchCommand (no parameter, as the app sets none).
        public void OnSearchButtonPressed()
        {
            // Unlike Xamarin.Forms, this stub has no SearchCommandParameter, so the command always
            // gets null, and it has no SearchButtonPressed event to raise after the command.
            // SearchCommand is also not wired to a CommandGuard, so the bar stays enabled while
            // the command cannot execute, where Xamarin.Forms disables it.
            var cmd = SearchCommand;
            if (cmd != null && cmd.CanExecute(null)) cmd.Execute(null);
        }
    }

    public partial class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BP.Of<Switch, bool>(nameof(IsToggled), false, BindingMode.TwoWay,
            (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));
        public static readonly BindableProperty ThumbColorProperty = BP.Of<Switch, Color>(nameof(ThumbColor), Color.Default);
        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color ThumbColor { get => (Color)GetValue(ThumbColorProperty); set => SetValue(ThumbColorProperty, value); }
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public partial class CheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BP.Of<CheckBox, bool>(nameof(IsChecked), false, BindingMode.TwoWay,
            (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));
        public static readonly BindableProperty ColorProperty = BP.Of<CheckBox, Color>(nameof(Color), Color.Default);
        public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
    }

    public class CheckedChangedEventArgs : EventArgs
    {
        public CheckedChangedEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public partial class DatePicker : View
    {
        /// <summary>
        /// This stub has no MinimumDate or MaximumDate, so the coercion only drops the time of day
        /// and any date is kept. Xamarin.Forms also clamps the value into that range and rejects
        /// dates outside it.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DatePicker), default(DateTime), BindingMode.TwoWay,
            coerceValue: (b, v) => ((DateTime)v).Date, propertyChanged: (b, o, n) => ((DatePicker)b).DateSelected?.Invoke(b, new DateChangedEventArgs((DateTime)o, (DateTime)n)),
            defaultValueCreator: b => DateTime.Today);
        public static readonly BindableProperty FormatProperty = BP.Of<DatePicker, string>(nameof(Format), "d");
        public static readonly BindableProperty TextColorProperty = BP.Of<DatePicker, Color>(nameof(TextColor), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BP.Of<DatePicker, double>(nameof(FontSize), 14d);
        public static readonly BindableProperty FontFamilyProperty = BP.Of<DatePicker, string>(nameof(FontFamily));

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public string Format { get => (string)GetValue(FormatProperty); set => SetValue(FormatProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime oldDate, DateTime newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime OldDate { get; }
        public DateTime NewDate { get; }
    }

    public partial class Picker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BP.Of<Picker, IList>(nameof(ItemsSource));
        /// <summary>
        /// SelectedIndex is not coerced here, so an index such as 7 on a three-item list is stored
        /// as 7 with SelectedItem null. Xamarin.Forms clamps it to the range -1 to Count - 1 and
        /// raises SelectedIndexChanged, an event this stub does not have.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(Picker), -1, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => { var p = (Picker)b; var l = p.ItemsSource; int i = (int)n; p.SelectedItem = l != null && i >= 0 && i < l.Count ? l[i] : null; });
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => { var p = (Picker)b; p.SelectedIndex = p.ItemsSource?.IndexOf(n) ?? -1; });
        public IList ItemsSource { get => (IList)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    }

    public partial class Image : View
    {
        public static readonly BindableProperty SourceProperty = BP.Of<Image, ImageSource>(nameof(Source), null, changed: Owned.Child);
        public static readonly BindableProperty AspectProperty = BP.Of<Image, Aspect>(nameof(Aspect));
        public static readonly BindableProperty IsAnimationPlayingProperty = BP.Of<Image, bool>(nameof(IsAnimationPlaying));
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public bool IsAnimationPlaying { get => (bool)GetValue(IsAnimationPlayingProperty); set => SetValue(IsAnimationPlayingProperty, value); }
    }

    public abstract partial class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        internal static ImageSource FromString(string s) => Uri.TryCreate(s, UriKind.Absolute, out Uri u) && u.Scheme != "file" ? FromUri(u) : FromFile(s);
        public static implicit operator ImageSource(string source) => source == null ? null : FromString(source);
        public static implicit operator ImageSource(Uri uri) => uri == null ? null : FromUri(uri);
        public virtual bool IsEmpty => false;
    }

    public sealed partial class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BP.Of<FileImageSource, string>(nameof(File));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public override string ToString() => File;
    }

    public sealed partial class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BP.Of<UriImageSource, Uri>(nameof(Uri));
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public bool CachingEnabled { get; set; } = true;
        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);
        public override bool IsEmpty => Uri == null;
        public override string ToString() => Uri?.ToString();
    }

    public partial class FontImageSource : ImageSource
    {
        public static readonly BindableProperty GlyphProperty = BP.Of<FontImageSource, string>(nameof(Glyph));
        public static readonly BindableProperty FontFamilyProperty = BP.Of<FontImageSource, string>(nameof(FontFamily));
        public static readonly BindableProperty SizeProperty = BP.Of<FontImageSource, double>(nameof(Size), 30d);
        public static readonly BindableProperty ColorProperty = BP.Of<FontImageSource, Color>(nameof(Color), Color.Default);
        public string Glyph { get => (string)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double Size { get => (double)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public partial class BoxView : View
    {
        public static readonly BindableProperty ColorProperty = BP.Of<BoxView, Color>(nameof(Color), Color.Default);
        public static readonly BindableProperty CornerRadiusProperty = BP.Of<BoxView, CornerRadius>(nameof(CornerRadius));
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    public partial class ActivityIndicator : View
    {
        public static readonly BindableProperty IsRunningProperty = BP.Of<ActivityIndicator, bool>(nameof(IsRunning));
        public static readonly BindableProperty ColorProperty = BP.Of<ActivityIndicator, Color>(nameof(Color), Color.Default);
        public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
    }

    public abstract partial class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
        public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
    }

    public partial class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BP.Of<UrlWebViewSource, string>(nameof(Url));
        public string Url { get => (string)GetValue(UrlProperty); set => SetValue(UrlProperty, value); }
    }

    public partial class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BP.Of<HtmlWebViewSource, string>(nameof(Html));
        public string Html { get => (string)GetValue(HtmlProperty); set => SetValue(HtmlProperty, value); }
    }

    public partial class WebView : View
    {
        public static readonly BindableProperty SourceProperty = BP.Of<WebView, WebViewSource>(nameof(Source));
        public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        /// <summary>
        /// Navigating is the only navigation event in this stub. Xamarin.Forms also raises
        /// Navigated when loading ends, and its event arguments also carry the navigation kind and
        /// the source.
        /// </summary>
        public event EventHandler<WebNavigatingEventArgs> Navigating;

        // A link tapped in the page: Navigating first; not cancelled, the page goes to it.
        internal void SendNavigating(string url)
        {
            var e = new WebNavigatingEventArgs(url);
            Navigating?.Invoke(this, e);
            if (!e.Cancel) Source = url;
        }
    }

    public class WebNavigatingEventArgs : EventArgs
    {
        public WebNavigatingEventArgs(string url) { Url = url; }
        public string Url { get; }
        public bool Cancel { get; set; }
    }

    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged { }

    public partial class GestureRecognizer : Element, IGestureRecognizer { }

    public sealed partial class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BP.Of<TapGestureRecognizer, ICommand>(nameof(Command));
        public static readonly BindableProperty CommandParameterProperty = BP.Of<TapGestureRecognizer, object>(nameof(CommandParameter));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public event EventHandler Tapped;
        internal bool HasTapped => Tapped != null;

        // A tap on the view that carries this recognizer.
        public void SendTapped(View sender)
        {
            var cmd = Command;
            if (cmd != null && cmd.CanExecute(CommandParameter)) cmd.Execute(CommandParameter);
            Tapped?.Invoke(sender, new TappedEventArgs(CommandParameter));
        }
    }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public abstract partial class BaseMenuItem : Element { }

    public partial class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty = BP.Of<MenuItem, string>(nameof(Text));
        public static readonly BindableProperty CommandProperty = BP.Of<MenuItem, ICommand>(nameof(Command), null, changed: (b, o, n) => ((MenuItem)b)._guard.Set((ICommand)n));
        /// <summary>
        /// Changing CommandParameter here does not call the guard's Update, so the item's enabled
        /// state keeps the CanExecute result for the old parameter until the command's
        /// CanExecuteChanged fires. Xamarin.Forms re-evaluates CanExecute when the parameter
        /// changes, as Button does above.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BP.Of<MenuItem, object>(nameof(CommandParameter));
        public static readonly BindableProperty IconImageSourceProperty = BP.Of<MenuItem, ImageSource>(nameof(IconImageSource), null, changed: Owned.Child);
        public static readonly BindableProperty IsEnabledProperty = BP.Of<MenuItem, bool>(nameof(IsEnabled), true);
        readonly CommandGuard _guard;
        public MenuItem() { _guard = new CommandGuard(this, () => CommandParameter); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public event EventHandler Clicked;

        // A tap on the item: Clicked, then the command.
        public void Activate()
        {
            if (!IsEnabled) return;
            Clicked?.Invoke(this, EventArgs.Empty);
            _guard.Run();
        }
    }

    public partial class ToolbarItem : MenuItem
    {
        public int Priority { get; set; }
    }
}
