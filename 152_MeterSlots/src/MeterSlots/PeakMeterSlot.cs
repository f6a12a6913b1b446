/*
 * Keeps a held peak for a meter slot by hooking the base SlotVal setter, which calls
 * OnSlotValChanged after each write.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class PeakMeterSlot : MeterSlot
    {
        private long peakHoldTimestamp;

        public PeakMeterSlot()
        {
        }

        protected override void OnSlotValChanged()
        {
            base.OnSlotValChanged();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
                ProcessPeakHold();
        }

        // Process peak hold
        private void ProcessPeakHold()
        {
            // Higher values raise the peak at once; a lower one replaces it only after
            // PeakHoldTicks elapse.
            if (SlotVal > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
            {
                PeakHoldVal = SlotVal;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
