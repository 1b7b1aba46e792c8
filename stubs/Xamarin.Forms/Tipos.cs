// Stand-in for Xamarin.Forms (not served here): the value types, enums and event arguments the pages use.
// Each type that XAML writes as text has an internal Parse, as Forms has a type converter.
using System.Globalization;

namespace Xamarin.Forms
{
    public readonly struct Color : IEquatable<Color>
    {
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        /// <summary>
        /// A four-digit #ARGB text is not expanded here, and other lengths or non-hex digits throw,
        /// whereas Forms expands #ARGB and returns Color.Default for unsupported input.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 3) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            uint v = uint.Parse(hex, NumberStyles.HexNumber);
            return new Color((v >> 16 & 0xFF) / 255.0, (v >> 8 & 0xFF) / 255.0, (v & 0xFF) / 255.0, (v >> 24) / 255.0);
        }

        internal static Color Parse(string texto)
        {
            var nombrado = typeof(Color).GetField(texto.Trim(), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            return nombrado != null ? (Color)nombrado.GetValue(null) : FromHex(texto.Trim());
        }

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        /// <summary>
        /// This stub gives "#AARRGGBB", unlike Forms, which prints a bracketed list of components.
        /// </summary>
        public override string ToString() => this == Default ? "Default"
            : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
    }

    public readonly struct Thickness
    {
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        internal static Thickness Parse(string texto)
        {
            var n = texto.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
        }
    }

    public readonly struct Rectangle
    {
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        internal static Rectangle Parse(string texto)
        {
            var n = texto.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            return new Rectangle(n[0], n[1], n[2], n[3]);
        }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly struct LayoutOptions
    {
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        internal static LayoutOptions Parse(string texto) => (LayoutOptions)typeof(LayoutOptions).GetField(texto.Trim()).GetValue(null);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
    }

    public sealed class RowDefinition
    {
        /// <summary>
        /// A new row here is 0 Absolute, the struct's default, unlike Forms, where a RowDefinition
        /// starts at one Star.
        /// </summary>
        public GridLength Height { get; set; }
    }

    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large }

    public readonly struct Font
    {
        public double FontSize { get; }
        public FontAttributes FontAttributes { get; }

        Font(double size, FontAttributes attributes) { FontSize = size; FontAttributes = attributes; }

        public static Font SystemFontOfSize(double size, FontAttributes attributes = FontAttributes.None) => new Font(size, attributes);

        internal static Font Parse(string texto)
        {
            double tamaño = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            var atributos = FontAttributes.None;
            foreach (var parte in texto.Split(',').Select(p => p.Trim()))
            {
                if (double.TryParse(parte, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) tamaño = n;
                else atributos |= Enum.Parse<FontAttributes>(parte, true);
            }
            return new Font(tamaño, atributos);
        }
    }

    public readonly struct FlexBasis
    {
        public float Length { get; }
        public bool IsRelative { get; }

        public FlexBasis(float length, bool isRelative = false) { Length = length; IsRelative = isRelative; }

        internal static FlexBasis Parse(string texto) => texto.EndsWith("%")
            ? new FlexBasis(float.Parse(texto.TrimEnd('%'), CultureInfo.InvariantCulture) / 100, true)
            : new FlexBasis(float.Parse(texto, CultureInfo.InvariantCulture));
    }

    public class Keyboard
    {
        /// <summary>
        /// Only Numeric and Email exist in this stub, so Parse of another name such as Default or
        /// Telephone fails on a null property, unlike Forms, which defines those keyboards.
        /// </summary>
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();

        internal static Keyboard Parse(string texto) => (Keyboard)typeof(Keyboard).GetProperty(texto.Trim()).GetValue(null);
    }

    public class ImageSource
    {
        public string Origen { get; private set; }
        /// <summary>
        /// Keeps the text as given, unlike Forms, which makes a URI source from an absolute
        /// non-file URI and a file source otherwise.
        /// </summary>
        public static implicit operator ImageSource(string source) => new ImageSource { Origen = source };
        public override string ToString() => Origen;
    }

    public class WebViewSource
    {
        public string Url { get; private set; }
        public static implicit operator WebViewSource(string url) => new WebViewSource { Url = url };
        public override string ToString() => Url;
    }

    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum ScrollBarVisibility { Default, Always, Never }
    public enum SeparatorVisibility { Default, None }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum FlexJustify { Start, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum FlexAlignItems { Stretch, Center, Start, End }
    public enum FlexAlignContent { Stretch, Center, Start, End, SpaceBetween, SpaceAround, SpaceEvenly }
    public enum FlexWrap { NoWrap, Wrap, Reverse }
    [Flags] public enum AbsoluteLayoutFlags { None = 0, XProportional = 1, YProportional = 2, WidthProportional = 4, HeightProportional = 8, PositionProportional = 3, SizeProportional = 12, All = 15 }

    public class TextChangedEventArgs : EventArgs
    {
        public string OldTextValue { get; }
        public string NewTextValue { get; }
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
    }

    public class FocusEventArgs : EventArgs
    {
        public VisualElement VisualElement { get; }
        public bool IsFocused { get; }
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
    }

    public class ToggledEventArgs : EventArgs
    {
        public bool Value { get; }
        public ToggledEventArgs(bool value) { Value = value; }
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public double OldValue { get; }
        public double NewValue { get; }
        public ValueChangedEventArgs(double oldValue, double newValue) { OldValue = oldValue; NewValue = newValue; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object Group { get; }
        public object Item { get; }
        public ItemTappedEventArgs(object group, object item) { Group = group; Item = item; }
    }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public object SelectedItem { get; }
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
    }
}
