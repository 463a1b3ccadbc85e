// Stands in for Microcharts <= 0.8 and Microcharts.Forms: charts hold their entries; LineChart draws on an SKCanvas.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; } = new List<Entry>();
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float LabelTextSize { get; set; } = 16;
        public SKColor BackgroundColor { get; set; } = SKColors.White;

        public void Draw(SKCanvas canvas, int width, int height)
        {
            canvas.Clear(BackgroundColor);
            DrawContent(canvas, width, height);
        }

        public abstract void DrawContent(SKCanvas canvas, int width, int height);
    }

    public enum LineMode
    {
        None,
        Spline,
        Straight
    }

    public enum PointMode
    {
        None,
        Circle,
        Square
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; } = LineMode.Spline;
        public float LineSize { get; set; } = 3;
        public byte LineAreaAlpha { get; set; } = 32;
        public PointMode PointMode { get; set; } = PointMode.Circle;
        public byte PointAreaAlpha { get; set; } = 100;

        // Straight segments between the entries scaled into [MinValue, MaxValue].
        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
            var entries = Entries.ToList();
            var range = MaxValue - MinValue == 0 ? 1 : MaxValue - MinValue;
            SKPoint At(int i) => new SKPoint(entries.Count < 2 ? 0 : i * width / (float)(entries.Count - 1), height - (entries[i].Value - MinValue) / range * height);
            for (var i = 1; i < entries.Count && LineMode != LineMode.None; i++)
            {
                using (var paint = new SKPaint { Color = entries[i].Color, StrokeWidth = LineSize, IsAntialias = true })
                {
                    canvas.DrawLine(At(i - 1), At(i), paint);
                }
            }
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
