/*
 * Keeps a held peak and a held overload flag, updating each on every SlotVal write unless its
 * ManuallyUpdatedFields flag is set.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class PeakOverloadMeterSlot : MeterSlot
    {
        private long peakHoldTimestamp;
        private long overloadTimestamp;

        public PeakOverloadMeterSlot()
        {
        }

        protected override void OnSlotValChanged()
        {
            base.OnSlotValChanged();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
                ProcessPeakHold();

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
                ProcessOverload();
        }

        // Process peak hold
        private void ProcessPeakHold()
        {
            // Higher values raise the peak immediately; lower ones take over after the hold
            // expires.
            if (SlotVal > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
            {
                PeakHoldVal = SlotVal;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }

        // Process overload
        private void ProcessOverload()
        {
            // Every value at 1 or above restarts the overload timer, so after 1.2 then 0.5 the
            // flag stays true until OverloadHoldTicks pass since the 1.2.
            if (SlotVal >= 1)
            {
                Overload = true;
                overloadTimestamp = Stopwatch.GetTimestamp();
            }
            else if (Overload && Stopwatch.GetTimestamp() - overloadTimestamp > OverloadHoldTicks)
                Overload = false;
        }
    }
}
