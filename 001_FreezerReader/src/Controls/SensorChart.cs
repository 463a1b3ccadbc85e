using Microcharts;
using SkiaSharp;

namespace FreezerReader.Controls
{
    /// <summary>
    /// Radial chart of a sensor's value against its limit (entries are MyEntry)
    /// </summary>
    public class SensorChart : Chart
    {
        /// <summary>
        /// Where the drawing starts. CreateRadialChart passes its angle argument here.
        /// </summary>
        public float StartAngle { get; set; }

        public override void DrawContent(SKCanvas canvas, int width, int height)
        {
        }
    }
}
