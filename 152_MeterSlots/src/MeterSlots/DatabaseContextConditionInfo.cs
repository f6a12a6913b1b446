/*
 * Keeps a peak-hold value for a slot, updated each time the base class's reading setter calls
 * CheckSelection.
 */
namespace PRIRORA.MeterSlotsLib
{
    internal class DatabaseContextConditionInfo : PackageSettingsConditionInfo
    {
        private long peakHoldTimestamp;

        public DatabaseContextConditionInfo()
        {
        }

        protected override void CheckSelection()
        {
            base.CheckSelection();
            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.PeakHoldVal))
            {
                UpdatePeakHold();
            }
        }

        private void UpdatePeakHold()
        {
            // The peak resets when a higher reading arrives or the hold expires; peakHoldTimestamp
            // starts at 0, so the first call normally resets it, and NaN compares false, so a NaN
            // reading or peak changes only on expiry.
            if (NavigateCondition > PeakHoldVal || System.Diagnostics.Stopwatch.GetTimestamp() - peakHoldTimestamp > GenerateContext)
            {
                PeakHoldVal = NavigateCondition;
                peakHoldTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            }
        }
    }
}
