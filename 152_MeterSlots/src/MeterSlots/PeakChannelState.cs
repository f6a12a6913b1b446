using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    /// For managing peak hold state
    /// </summary>
    class PeakChannelState:ChannelState
    {
        private long peakHoldTimestamp;
        public PeakChannelState():base()
        {
        }

        /// <summary>
        /// Take action based on channel input values
        /// </summary>
        protected override void OnSlotValChanged()
        {
            base.OnSlotValChanged();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                UpdatePeakHold();
            }
        }

        /// <summary>
        /// Hold peak value
        /// </summary>
        private void UpdatePeakHold()
        {
            // A higher level takes over at once. A lower one replaces the held peak only after
            // PeakHoldTimeout ticks have passed since it was last set.
            if (SlotVal > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTimeout)
            {
                PeakHoldVal = SlotVal;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
