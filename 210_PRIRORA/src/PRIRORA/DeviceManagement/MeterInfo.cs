/*
 * Holds a meter's name and its segment dB levels, and derives range values from that array.
 */
using System.Linq;
using PRIRORA.TelviLor;

namespace PRIRORA.DeviceManagement
{
    public class MeterInfo : IHasMeterRangeInfo
    {
        private string _name;
        private double[] _segments;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public double[] Segments
        {
            get => _segments;
            set => _segments = value;
        }

        public int SegmentCount => Segments.Length;

        /// <summary>
        /// Min and max take the first and last elements without searching, so null or empty
        /// Segments throws here.
        /// </summary>
        public double MinMeterdB => Segments.First();

        public double MaxMeterdB => Segments.Last();

        /// <summary>
        /// This is one dB below the first segment, e.g. -60 gives -61.
        /// </summary>
        public double InitialMeterdB => MinMeterdB - 1.0;
    }
}
