// Stands in for Microcharts <= 0.8 and Microcharts.Forms: charts hold their entries (the device prints them); nothing draws.
using System.Collections.Generic;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    /// <summary>
    /// Chart classes that only hold their entries and settings; nothing is drawn.
    /// </summary>
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; } = new List<Entry>();
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float LabelTextSize { get; set; }
        public SKColor BackgroundColor { get; set; }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public enum LineMode
    {
        Straight
    }

    public enum PointMode
    {
        None
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }
        public float LineSize { get; set; }
        public byte LineAreaAlpha { get; set; }
        public PointMode PointMode { get; set; }
        public byte PointAreaAlpha { get; set; }

        /// <summary>
        /// Empty here, unlike Microcharts, whose LineChart draws its line in this method.
        /// </summary>
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
        }
    }
}

namespace Microcharts.Forms
{
    public class ChartView : View
    {
        public static readonly BindableProperty ChartProperty = BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView));

        public Chart Chart { get => (Chart)GetValue(ChartProperty); set => SetValue(ChartProperty, value); }
    }
}
