using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class MeterSlot
    {
        private ManuallyUpdatedFields manuallyUpdatedFields;
        /// <summary>
        /// slotVal starts as NaN, the NoValue marker, and every comparison against NaN is false.
        /// </summary>
        private double slotVal = double.NaN, peakHoldVal;
        private bool overload;
        public const double NoValue = double.NaN;

        public MeterSlot()
        {
        }

        // For unit tests
        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get => manuallyUpdatedFields;
            set => manuallyUpdatedFields = value;
        }

        /// <summary>
        /// A PeakHoldDuration of 11 means hold forever and is mapped to int.MaxValue seconds.
        /// </summary>
        protected static bool IsPeakHoldInfinite => Singleton<MeterSettings>.Instance.PeakHoldDuration == 11;

        /// <summary>
        /// Seconds times ticks per second, e.g. 2 s at 10,000,000 Hz gives 20,000,000 ticks.
        /// </summary>
        protected static double PeakHoldTicks => Stopwatch.Frequency *
            (IsPeakHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        protected static bool IsOverloadHoldInfinite => Singleton<MeterSettings>.Instance.OverloadHoldDuration == 61;

        protected static double OverloadHoldTicks => Stopwatch.Frequency *
            (IsOverloadHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        // Can't be read-only because of tests; making this read-write creates a public API that MeterSlots doesn't need.
        public double SlotVal
        {
            get => slotVal;
            internal set
            {
                // A pinned SlotVal ignores the new value but OnSlotValChanged still runs, so peak
                // and overload follow the pinned value.
                if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal))
                    slotVal = value;
                OnSlotValChanged();
            }
        }

        // Can't be read-only because of tests; making this read-write creates a public API that MeterSlots doesn't need.
        public double PeakHoldVal
        {
            get => peakHoldVal;
            internal set => peakHoldVal = value;
        }

        // Can't be read-only because of tests; making this read-write creates a public API that MeterSlots doesn't need.
        public bool Overload
        {
            get => overload;
            internal set => overload = value;
        }

        protected virtual void OnSlotValChanged()
        {
        }

        public void Reset()
        {
            // Goes through the setter so derived slots process the NaN.
            SlotVal = double.NaN;
        }
    }
}
