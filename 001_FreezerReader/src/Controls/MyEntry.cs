/*
 * Microcharts chart entry that also carries a scale and start and stop angles alongside its value.
 */
using Microcharts;

namespace FreezerReader.Controls
{
    public class MyEntry : Entry
    {
        public MyEntry(float value) : base(value)
        {
            value = Value;
        }

        public float Scale { get; set; }
        public float StartAngle { get; set; }
        public float StopAngle { get; set; }
    }
}
