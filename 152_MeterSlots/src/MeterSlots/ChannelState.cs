using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// Peak hold, clip detection, and hold and clear actions performed when channel values are changed
    /// </summary>
    internal class ChannelState
    {
        private ManuallyUpdatedFields manuallyUpdatedFields;
        private double slotVal = double.NaN;
        public const double ClearedValue = double.NaN;
        private double peakHoldVal;
        private bool overload;
        public ChannelState()
        {
        }

        /// <summary>
        /// Fields that are set manually and not updated automatically
        /// </summary>
        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get
            {
                return manuallyUpdatedFields;
            }
            set
            {
                manuallyUpdatedFields = value;
            }
        }

        protected static bool IsPeakHoldInfinite
        {
            // A setting of exactly 11 means the peak is held forever instead of for 11 seconds.
            get { return (Singleton<MeterSettings>.Instance.PeakHoldDuration == 11d); }
        }
        /// <summary>
        /// Length of time that peak hold will continue after channel level drops
        /// </summary>
        protected static double PeakHoldTimeout
        {
            get
            {
                // Converts seconds to Stopwatch ticks, e.g. 2 s at a frequency of 10,000,000 gives
                // 20,000,000. The product is a double, so int.MaxValue seconds cannot overflow.
                return Stopwatch.Frequency * (IsPeakHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);
            }
        }

        protected static bool IsOverloadHoldInfinite
        {
            // A setting of exactly 61 means the clip flag is held forever.
            get { return (Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61d); }
        }
        /// <summary>
        /// Length of time that clip (overload) state will extend after the end of a clip event
        /// </summary>
        protected static double OverloadHoldTimeout
        {
            get
            {
                return Stopwatch.Frequency * (IsOverloadHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);
            }
        }

        /// <summary>
        /// Current value of the channel level without the effect of peak hold
        /// </summary>
        public double SlotVal
        {
            get
            {
                return slotVal;
            }
            internal set
            {
                // When SlotVal is marked manual, the new value is dropped. OnSlotValChanged still
                // runs, so peak hold and clip timing advance on the kept value.
                if ( !ManuallyUpdatedFields.HasFlag( ManuallyUpdatedFields.SlotVal ) )
                {
                    slotVal = value;
                }

                OnSlotValChanged();
            }
        }

        /// <summary>
        /// Held max value
        /// </summary>
        public double PeakHoldVal
        {
            get
            {
                return peakHoldVal;
            }
            internal set
            {
                peakHoldVal = value;
            }
        }

        /// <summary>
        /// True when clip event in progress.
        /// </summary>
        public bool Overload
        {
            get
            {
                return overload;
            }
            internal set
            {
                overload = value;
            }
        }

        /// <summary>
        /// Called whenever the channel value is set
        /// </summary>
        protected virtual void OnSlotValChanged()
        {

        }
        /// <summary>
        /// Clear the channel value
        /// </summary>
        public void Clear()
        {
            // NaN compares false with everything, so a cleared value never raises the peak or sets
            // the clip flag.
            SlotVal = ClearedValue;
        }
    }
}
