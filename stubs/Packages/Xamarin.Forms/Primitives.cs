// Stand-in for Xamarin.Forms (not served here): value types (Color, Thickness, LayoutOptions, GridLength, Rectangle…),
// enums, fonts and named sizes (Android values), keyboards and the string type converters XAML and code use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum StackOrientation { Vertical, Horizontal }
    public enum Aspect { AspectFit, AspectFill, Fill }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = ~0 }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum SelectionMode { None, Single, Multiple }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum SeparatorVisibility { Default, None }
    [Flags] public enum KeyboardFlags { None = 0, CapitalizeSentence = 1, Spellcheck = 2, Suggestions = 4, CapitalizeWord = 8, CapitalizeCharacter = 16, CapitalizeNone = 32, All = ~0 }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum LayoutAlignment { Start, Center, End, Fill }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public partial struct Color
    {
        readonly bool _set;
        public Color(double r, double g, double b, double a) { R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a); _set = true; }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }
        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => !_set;

        /// <summary>
        /// Default here is the all-zero struct, so its R, G, B and A read 0, unlike Xamarin.Forms,
        /// where Color.Default reports -1 for each component; only IsDefault tells it apart from
        /// transparent black.
        /// </summary>
        public static Color Default => default(Color);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color LightGray = FromRgb(211, 211, 211);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public static Color FromHex(string hex)
        {
            hex = (hex ?? "").Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            int H(int i) => int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber);
            if (hex.Length == 6) return FromRgb(H(0), H(2), H(4));
            if (hex.Length == 8) return FromRgba(H(2), H(4), H(6), H(0));
            return Default;
        }

        public string ToHex() => $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        public override bool Equals(object obj) => obj is Color c && c._set == _set && c.R == R && c.G == G && c.B == B && c.A == A;
        public override int GetHashCode() => HashCode.Combine(_set, R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// Gives "Default" or the #AARRGGBB hex string, unlike Xamarin.Forms, whose Color.ToString
        /// gives a bracketed "[Color: A=…, R=…, G=…, B=…, Hue=…, Saturation=…, Luminosity=…]" text.
        /// </summary>
        public override string ToString() => IsDefault ? "Default" : ToHex();

        internal static Color Parse(string s)
        {
            s = s.Trim();
            if (s.StartsWith("#")) return FromHex(s);
            var f = typeof(Color).GetField(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            if (f != null) return (Color)f.GetValue(null);
            var p = typeof(Color).GetProperty(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            if (p != null && p.PropertyType == typeof(Color)) return (Color)p.GetValue(null);
            throw new InvalidOperationException($"Cannot convert \"{s}\" into Xamarin.Forms.Color");
        }
    }

    public partial struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override bool Equals(object obj) => obj is Thickness t && t.Left == Left && t.Top == Top && t.Right == Right && t.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);

        internal static Thickness Parse(string s)
        {
            var n = Nums(s);
            switch (n.Length)
            {
                case 1: return new Thickness(n[0]);
                case 2: return new Thickness(n[0], n[1]);
                case 4: return new Thickness(n[0], n[1], n[2], n[3]);
            }
            throw new InvalidOperationException($"Cannot convert \"{s}\" into Xamarin.Forms.Thickness");
        }

        internal static double[] Nums(string s) => s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    }

    public partial struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        internal static LayoutOptions Parse(string s)
        {
            var f = typeof(LayoutOptions).GetField(s.Trim().Replace("LayoutOptions.", ""));
            if (f == null) throw new InvalidOperationException($"Cannot convert \"{s}\" into Xamarin.Forms.LayoutOptions");
            return (LayoutOptions)f.GetValue(null);
        }
    }

    public partial struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// Takes any value, unlike Xamarin.Forms, where the GridLength constructor throws
        /// ArgumentException for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);

        internal static GridLength Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (s.EndsWith("*")) return new GridLength(s.Length == 1 ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
            return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
        }
    }

    public partial struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public partial struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        public static readonly Size Zero = default(Size);
    }

    public partial struct SizeRequest
    {
        public SizeRequest(Size request, Size minimum) { Request = request; Minimum = minimum; }
        public SizeRequest(Size request) : this(request, request) { }
        public Size Request { get; set; }
        public Size Minimum { get; set; }
    }

    public partial struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        internal static Rectangle Parse(string s)
        {
            var n = s.Split(',').Select(x => x.Trim().Equals("AutoSize", StringComparison.OrdinalIgnoreCase) ? AbsoluteLayout.AutoSize : double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            if (n.Length == 2) return new Rectangle(n[0], n[1], AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize);
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public partial struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this(uniformRadius, uniformRadius, uniformRadius, uniformRadius) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniformRadius) => new CornerRadius(uniformRadius);

        internal static CornerRadius Parse(string s)
        {
            var n = Thickness.Nums(s);
            return n.Length == 4 ? new CornerRadius(n[0], n[1], n[2], n[3]) : new CornerRadius(n[0]);
        }
    }

    [System.ComponentModel.TypeConverter(typeof(FontTypeConverter))]
    public partial struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public static Font Default => default(Font);
        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes = FontAttributes.None) => new Font { NamedSize = size, FontSize = Device.GetNamedSize(size, typeof(Label)), FontAttributes = attributes };
        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
    }

    public partial class Keyboard
    {
        readonly string _name;
        internal Keyboard(string name, KeyboardFlags flags = KeyboardFlags.None) { _name = name; Flags = flags; }
        internal KeyboardFlags Flags { get; }
        /// <summary>
        /// Only Default and Numeric exist here, so Parse finds no property for names such as
        /// "Email", "Text", "Chat", "Url", "Telephone" or "Plain" and throws, unlike Xamarin.Forms,
        /// which defines those keyboards and converts those names.
        /// </summary>
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Create(KeyboardFlags flags) => new Keyboard("Custom", flags);
        public override string ToString() => _name;

        internal static Keyboard Parse(string s)
        {
            var p = typeof(Keyboard).GetProperty(s.Trim().Replace("Keyboard.", ""), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (p == null) throw new InvalidOperationException($"Cannot convert \"{s}\" into Xamarin.Forms.Keyboard");
            return (Keyboard)p.GetValue(null);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    // Names the property a constructor parameter stands for (XAML passes TargetType / Orientation through it).
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ParameterAttribute : Attribute
    {
        public ParameterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public abstract partial class TypeConverter
    {
        public virtual object ConvertFromInvariantString(string value) => throw new NotImplementedException();
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            if (Enum.TryParse(value.Trim().Replace("NamedSize.", ""), out NamedSize ns)) return Device.GetNamedSize(ns, typeof(Label));
            throw new InvalidOperationException($"Cannot convert \"{value}\" into System.Double");
        }
    }

    public class GridLengthTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => GridLength.Parse(value); }
    public class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value.Trim().Replace("TextAlignment.", "");
            if (v.Equals("Left", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Start;
            if (v.Equals("Right", StringComparison.OrdinalIgnoreCase)) return TextAlignment.End;
            if (v.Equals("Middle", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Center;
            return Enum.Parse(typeof(TextAlignment), v, true);
        }
    }
    public class FontAttributesConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => value.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(FontAttributes.None, (a, p) => a | (FontAttributes)Enum.Parse(typeof(FontAttributes), p.Trim(), true));
    }
    public class CornerRadiusTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => CornerRadius.Parse(value); }
    public class KeyboardTypeConverter : TypeConverter { public override object ConvertFromInvariantString(string value) => Keyboard.Parse(value); }
    public class FontTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = value.Split(',').Select(p => p.Trim()).ToList();
            var attrs = FontAttributes.None; double size = -1; string family = null;
            foreach (var p in parts)
            {
                if (p.Equals("Bold", StringComparison.OrdinalIgnoreCase)) attrs |= FontAttributes.Bold;
                else if (p.Equals("Italic", StringComparison.OrdinalIgnoreCase)) attrs |= FontAttributes.Italic;
                else if (double.TryParse(p, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) size = d;
                else if (Enum.TryParse(p, out NamedSize ns)) return Font.SystemFontOfSize(ns, attrs);
                else family = p;
            }
            return family != null ? Font.OfSize(family, size) : Font.SystemFontOfSize(size, attrs);
        }
    }

    // String -> value for the types XAML, setters and bindings give as text.
    internal static class TypeConvs
    {
        public static Func<string, object> For(Type t)
        {
            if (t == typeof(Color)) return s => Color.Parse(s);
            if (t == typeof(Thickness)) return s => Thickness.Parse(s);
            if (t == typeof(LayoutOptions)) return s => LayoutOptions.Parse(s);
            if (t == typeof(GridLength)) return s => GridLength.Parse(s);
            if (t == typeof(Rectangle)) return s => Rectangle.Parse(s);
            if (t == typeof(CornerRadius)) return s => CornerRadius.Parse(s);
            if (t == typeof(Keyboard)) return s => Keyboard.Parse(s);
            if (t == typeof(Font)) return s => new FontTypeConverter().ConvertFromInvariantString(s);
            if (t == typeof(TextAlignment)) return s => new TextAlignmentConverter().ConvertFromInvariantString(s);
            if (t == typeof(FontAttributes)) return s => new FontAttributesConverter().ConvertFromInvariantString(s);
            if (t == typeof(ImageSource)) return s => ImageSource.FromString(s);
            if (t == typeof(double)) return s => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : new FontSizeConverter().ConvertFromInvariantString(s);
            if (t == typeof(Type)) return s => Type.GetType(s, true);
            if (t == typeof(IList<string>)) return s => s.Split(',').Select(x => x.Trim()).ToList();
            return null;
        }
    }
}
