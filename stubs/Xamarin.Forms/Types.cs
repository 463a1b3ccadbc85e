// Stands in for Xamarin.Forms.Core: value types, enums, attributes and type converters (strings from XAML and bindings).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }
    public enum NamedSize { Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption }
    public enum TextAlignment { Start, Center, End }
    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum StackOrientation { Vertical, Horizontal }
    public enum LayoutAlignment { Start, Center, End, Fill }
    public enum GridUnitType { Absolute, Star, Auto }
    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public struct Color
    {
        public Color(double r, double g, double b, double a) { R = r; G = g; B = b; A = a; }
        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromHex(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                throw new FormatException("Bad colour: #" + hex);
            return FromRgba((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255, (int)(v >> 24));
        }

        public static readonly Color Default = new Color(-1, -1, -1, -1);
        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color DarkGray = FromRgb(169, 169, 169);
        public static readonly Color LightGray = FromRgb(211, 211, 211);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color SteelBlue = FromRgb(70, 130, 180);
        public static readonly Color Pink = FromRgb(255, 192, 203);
        public static readonly Color DarkBlue = FromRgb(0, 0, 139);
        public static readonly Color LightBlue = FromRgb(173, 216, 230);

        public override string ToString()
        {
            var me = this;
            var name = typeof(Color).GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => f.FieldType == typeof(Color) && me.Equals(f.GetValue(null)));
            return name != null ? name.Name : $"#{(int)(A * 255):X2}{(int)(R * 255):X2}{(int)(G * 255):X2}{(int)(B * 255):X2}";
        }
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public struct LayoutOptions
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
    }

    public class Keyboard
    {
        private readonly string name;
        private Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard("Default");
        public static Keyboard Plain { get; } = new Keyboard("Plain");
        public static Keyboard Text { get; } = new Keyboard("Text");
        public static Keyboard Numeric { get; } = new Keyboard("Numeric");
        public static Keyboard Telephone { get; } = new Keyboard("Telephone");
        public static Keyboard Email { get; } = new Keyboard("Email");
        public static Keyboard Url { get; } = new Keyboard("Url");
        public static Keyboard Chat { get; } = new Keyboard("Chat");
        public override string ToString() => name;
    }

    public class Easing
    {
        private readonly Func<double, double> function;
        public Easing(Func<double, double> easingFunc) { function = easingFunc; }
        public double Ease(double v) => function(v);
        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing BounceOut = new Easing(x => 1 - Math.Abs(Math.Cos(x * Math.PI * 2.5)) * (1 - x));
    }

    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        public static implicit operator ImageSource(string source) => source == null ? null : FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource));
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public static implicit operator FileImageSource(string file) => file == null ? null : new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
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
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);
        public virtual object ConvertFromInvariantString(string value) => throw new NotSupportedException();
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
                if (type.IsEnum && value is IConvertible) { result = Enum.ToObject(type, Convert.ToInt64(value)); return true; }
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

        private static bool Implicit(object value, Type type, out object result)
        {
            foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if (m.Name != "op_Implicit" || m.ReturnType != type) continue;
                var p = m.GetParameters()[0].ParameterType;
                if (p.IsInstanceOfType(value) || (value is IConvertible && p.IsPrimitive && value.GetType().IsPrimitive))
                {
                    result = m.Invoke(null, new[] { p.IsInstanceOfType(value) ? value : Convert.ChangeType(value, p, CultureInfo.InvariantCulture) });
                    return true;
                }
            }
            result = null;
            return false;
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
            else if (type == typeof(Color)) result = s.StartsWith("#") ? Color.FromHex(s) : Named(s, type);
            else if (type == typeof(Thickness))
            {
                var n = s.Split(s.Contains(",") ? new[] { ',' } : new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(x => double.Parse(x.Trim(), NumberStyles.Float, inv)).ToArray();
                result = n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : n.Length == 4 ? new Thickness(n[0], n[1], n[2], n[3]) : (object)null;
            }
            else if (type == typeof(GridLength))
            {
                if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase)) result = GridLength.Auto;
                else if (s.EndsWith("*")) result = new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), NumberStyles.Float, inv), GridUnitType.Star);
                else result = new GridLength(double.Parse(s, NumberStyles.Float, inv));
            }
            else if (typeof(ImageSource).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(FileImageSource))) result = new FileImageSource { File = s };
            else if (type == typeof(TimeSpan)) result = TimeSpan.Parse(s, inv);
            else if (type == typeof(Uri)) result = new Uri(s, UriKind.RelativeOrAbsolute);
            else result = Named(s, type) ?? (Implicit(s, type, out var r) ? r : null);
            return result != null;
        }

        // A public static field or property of the type itself (Color.Red, LayoutOptions.End, Keyboard.Numeric, Easing.SinOut).
        private static object Named(string name, Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = type.GetField(name, flags);
            if (field != null && field.FieldType == type) return field.GetValue(null);
            var property = type.GetProperty(name, flags);
            return property != null && property.PropertyType == type ? property.GetValue(null) : null;
        }
    }
}
