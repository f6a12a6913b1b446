using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// For internal tracking of peak hold, peak hold timeout, and ClipDetected timeout.
    /// </summary>
    class PeakClipChannelState:ChannelState
    {
        private long peakHoldTimestamp;
        private long overloadTimestamp;
        public PeakClipChannelState()
            : base()
        {
        }
        /// <summary>
        /// Take action based on channel values
        /// </summary>
        protected override void OnSlotValChanged()
        {
            base.OnSlotValChanged();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                UpdatePeakHold();
            }
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
            {
                UpdateOverload();
            }

        }

        /// <summary>
        /// Hold the current peak value
        /// </summary>
        private void UpdatePeakHold()
        {
            // A higher level replaces the held peak at once. A lower one replaces it only after
            // PeakHoldTimeout ticks, and the hold then restarts from that level.
            if (SlotVal > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTimeout)
            {
                PeakHoldVal = SlotVal;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }

        /// <summary>
        /// Clip indicator based on input
        /// </summary>
        private void UpdateOverload()
        {
            // Full scale is 1.0. Each sample at or above it restarts the timer, so the flag clears
            // only OverloadHoldTimeout ticks after the last clipping sample.
            if (SlotVal >= 1.0)
            {
                Overload = true;
                overloadTimestamp = Stopwatch.GetTimestamp();
            }
            else
            {
                if (Overload && Stopwatch.GetTimestamp() - overloadTimestamp > OverloadHoldTimeout)
                {
                    Overload = false;
                }
            }
        }
    }
}
