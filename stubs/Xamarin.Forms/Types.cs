// Stands in for Xamarin.Forms.Core: value types, enums, attributes and type converters (strings from XAML and bindings).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    /// <summary>
    /// Only five names exist here, while Xamarin.Forms also has Default, Body, Header, Title and
    /// Caption, so those names fail to convert from a string here.
    /// </summary>
    public enum NamedSize { Micro, Small, Medium, Large, Subtitle }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { WordWrap }
    public enum StackOrientation { Vertical, Horizontal }

    public struct Color
    {
        private Color(long argb) { Argb = argb; }

        private long Argb { get; }

        // "#RRGGBB" or "#AARRGGBB" (XAML and the view models).
        internal static Color Parse(string s)
        {
            // Three- and four-digit forms such as "#FFF" throw here, though Xamarin.Forms'
            // Color.FromHex accepts them.
            var hex = s.Length == 7 ? "FF" + s.Substring(1) : s.Substring(1);
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                throw new FormatException("Bad colour: " + s);
            return new Color(v);
        }

        public static readonly Color Default = new Color(-1);
        public static readonly Color Transparent = Parse("#00FFFFFF");
        public static readonly Color White = Parse("#FFFFFF");
        public static readonly Color Black = Parse("#000000");
        public static readonly Color Gray = Parse("#808080");
        public static readonly Color DarkGray = Parse("#A9A9A9");
        public static readonly Color LightGray = Parse("#D3D3D3");
        public static readonly Color Red = Parse("#FF0000");
        public static readonly Color Green = Parse("#008000");
        public static readonly Color SteelBlue = Parse("#4682B4");
        public static readonly Color Pink = Parse("#FFC0CB");
        public static readonly Color DarkBlue = Parse("#00008B");
        public static readonly Color LightBlue = Parse("#ADD8E6");

        // The name of a named colour, else #AARRGGBB.
        public override string ToString()
        {
            // Xamarin.Forms' Color.ToString instead prints the channels, as "[Color: A=…, R=…,
            // G=…, B=…, Hue=…, Saturation=…, Luminosity=…]".
            var me = this;
            var name = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => me.Equals(f.GetValue(null)));
            return name != null ? name.Name : $"#{Argb:X8}";
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        /// <summary>
        /// Private here, unlike Xamarin.Forms, where Left, Top, Right and Bottom are public.
        /// </summary>
        private double Left { get; }
        private double Top { get; }
        private double Right { get; }
        private double Bottom { get; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public struct GridLength
    {
        private GridLength(double value, bool star) { Value = value; IsStar = star; }
        public GridLength(double value) : this(value, false) { }

        /// <summary>
        /// Private here, unlike Xamarin.Forms, where Value and GridUnitType are public.
        /// </summary>
        private double Value { get; }
        private bool IsStar { get; }

        public static readonly GridLength Auto = new GridLength(-1, false);
        public static readonly GridLength Star = new GridLength(1, true);

        internal static GridLength Parse(string s, IFormatProvider inv)
            => s.Equals("Auto", StringComparison.OrdinalIgnoreCase) ? Auto
            : s.EndsWith("*") ? new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), NumberStyles.Float, inv), true)
            : new GridLength(double.Parse(s, NumberStyles.Float, inv));
    }

    public struct LayoutOptions
    {
        private LayoutOptions(int alignment, bool expands) { Alignment = alignment; Expands = expands; }

        private int Alignment { get; }
        private bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(0, false);
        public static readonly LayoutOptions Center = new LayoutOptions(1, false);
        public static readonly LayoutOptions End = new LayoutOptions(2, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(3, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(0, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(1, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(2, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(3, true);
    }

    public class Keyboard
    {
        public static readonly Keyboard Numeric = new Keyboard();
    }

    // Kept for the named easings the popups' XAML gives: nothing animates here.
    public class Easing
    {
        public static readonly Easing SinIn = new Easing();
        public static readonly Easing SinOut = new Easing();
        public static readonly Easing BounceOut = new Easing();
    }

    public abstract class ImageSource : Element
    {
        /// <summary>
        /// Every non-null string becomes a FileImageSource here, while Xamarin.Forms makes a
        /// UriImageSource from an absolute URI whose scheme is not file.
        /// </summary>
        public static implicit operator ImageSource(string source) => source == null ? null : new FileImageSource { File = source };
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }
        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        public override string ToString() => File;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        public Type Implementor { get; }
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
    }

    public class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (XFConvert.TryConvert(value, typeof(double), out var size)) return size;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into font size");
        }
    }

    // String and value conversions used by SetValue, the bindings and the XAML loader.
    internal static class XFConvert
    {
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = value;
            if (type == typeof(object) || (value != null && type.IsInstanceOfType(value))) return true;
            var underlying = Nullable.GetUnderlyingType(type);
            if (value == null || (underlying != null && value is string e && e.Trim() == ""))
            {
                result = null;
                return !type.IsValueType || underlying != null;
            }
            type = underlying ?? type;
            try
            {
                if (value is string s) return FromString(s.Trim(), type, out result);
                if (type == typeof(string)) { result = Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
                if (Implicit(value, type, out result)) return true;
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    result = Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException) { }
            result = null;
            return false;
        }

        // The type's user-defined conversions (ImageSource from a file name).
        private static bool Implicit(object value, Type type, out object result)
        {
            var op = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            result = op?.Invoke(null, new[] { value });
            return op != null;
        }

        // A public static field of the type itself (Color.Red, LayoutOptions.End, Keyboard.Numeric, Easing.SinOut).
        internal static object Named(string name, Type type)
        {
            var field = type.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field != null && field.FieldType == type ? field.GetValue(null) : null;
        }

        private static bool FromString(string s, Type type, out object result)
        {
            var inv = CultureInfo.InvariantCulture;
            result = null;
            if (type == typeof(string)) result = s;
            else if (type == typeof(bool)) { if (bool.TryParse(s, out bool b)) result = b; }
            else if (type.IsEnum) { if (s.Length > 0 && !char.IsDigit(s[0]) && Enum.TryParse(type, s, true, out var en)) result = en; }
            else if (type == typeof(double))
            {
                if (double.TryParse(s, NumberStyles.Float, inv, out double d)) result = d;
                else if (Enum.TryParse(s, true, out NamedSize ns)) result = Device.GetNamedSize(ns, typeof(Label));
            }
            else if (type.IsPrimitive || type == typeof(decimal)) result = Convert.ChangeType(s, type, inv);
            else if (type == typeof(Color)) result = s.StartsWith("#") ? Color.Parse(s) : Named(s, type);
            else if (type == typeof(Thickness))
            {
                var n = s.Split(',').Select(x => double.Parse(x.Trim(), NumberStyles.Float, inv)).ToArray();
                result = n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3]) : (object)null;
            }
            else if (type == typeof(GridLength)) result = GridLength.Parse(s, inv);
            else result = Named(s, type) ?? (Implicit(s, type, out var r) ? r : null);
            return result != null;
        }
    }
}
