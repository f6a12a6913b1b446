using System;
namespace PRIRORA.Diagnostics.Timing
{
    /// <summary>
    /// Calculates ticks min, max, average from a series of measurements.
    /// </summary>
    public class MinMaxTickTiming
    {
        private ulong max;
        private ulong sum;
        private uint count;
        /// <summary>
        /// min starts at ulong.MaxValue so the first sample always replaces it. max starts at 0,
        /// the lowest possible ulong.
        /// </summary>
        private ulong min = ulong.MaxValue;

        /// <summary>
        /// Generic timing constructor
        /// </summary>
        public MinMaxTickTiming()
        {
        }
        
        /// <summary>
        /// Set the min and max and sum and count values from a an individual new ulong value.
        /// </summary>
        /// <param name="value">The new measurement in ticks.</param>
        public void SetMinMax(ulong value)
        {
            if (value < min)
            {
                min = value;
            }

            if (value > max)
            {
                max = value;
            }
            
            // The sum of ticks can wrap silently if enough large samples are added, because it is
            // unchecked ulong arithmetic.
            sum += value;
            ++count;
        }

        /// <summary>
        /// Reset min, max, sum and count
        /// </summary>
        public void Reset()
        {
            min = ulong.MaxValue;
            // Zero is the lowest possible ulong, so any sample raises max.
            max = 0;
            sum = 0;
            count = 0;
        }

        /// <summary>
        /// Gets the current min, max and average in ticks, and the count.
        /// </summary>
        /// <returns>String representing information about this class.</returns>
        public override string ToString()
        {
            if (count == 0)
            {
                return "No data.";
            }

            // The values are integer tick counts, so the "0.000" formats just add ".000". The
            // average is truncated by integer division, for example 7 / 2 shows as 3.000.
            return $"Min {min,5:0.000}, " +
                   $"Max {max,9:####0.000}, " +
                   $"Ave {(sum / count),5:0.000}, " +
                   $"Count {count}";
        }
    }
}
