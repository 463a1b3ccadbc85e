using System.Collections.Generic;
using System.Linq;

namespace FreezerReader.Utils
{
    // Mean of the last values added, over a window of at most `period` values
    public class SimpleMovingAverage
    {
        private readonly int period;
        private readonly Queue<double> values = new Queue<double>();

        public SimpleMovingAverage(int period)
        {
            this.period = period;
        }

        public void AddData(double value)
        {
            values.Enqueue(value);
            if (values.Count > period)
            {
                values.Dequeue();
            }
        }

        // count: how many values were added so far (the window is shorter at the start)
        public double getMean(int count)
        {
            int n = System.Math.Min(System.Math.Max(count, 1), values.Count);
            return n == 0 ? 0 : values.Skip(values.Count - n).Average();
        }
    }
}
