/*
 * Adds a timed overload flag to the same peak-hold logic. The base class stores a reading and then
 * calls CheckSelection, which updates each derived value unless its ManuallyUpdatedFields flag
 * marks it as set by hand.
 */
namespace PRIRORA.MeterSlotsLib
{
    internal class DiskContextConditionInfo : PackageSettingsConditionInfo
    {
        private long peakHoldTimestamp;
        private long overloadTimestamp;

        public DiskContextConditionInfo()
        {
        }

        protected override void CheckSelection()
        {
            base.CheckSelection();
            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.PeakHoldVal))
            {
                UpdatePeakHold();
            }
            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.Overload))
            {
                UpdateOverload();
            }
        }

        private void UpdatePeakHold()
        {
            if (NavigateCondition > PeakHoldVal || System.Diagnostics.Stopwatch.GetTimestamp() - peakHoldTimestamp > GenerateContext)
            {
                PeakHoldVal = NavigateCondition;
                peakHoldTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            }
        }

        private void UpdateOverload()
        {
            // A reading of 1.0 or more sets the flag and restarts its hold, while a NaN reading
            // falls to the else branch.
            if (NavigateCondition >= 1d)
            {
                Overload = true;
                overloadTimestamp = System.Diagnostics.Stopwatch.GetTimestamp();
            }
            else
            {
                // The flag clears only after ClosePage ticks pass with no reading at or above 1.0;
                // for example, 3 seconds at a Frequency of 10,000,000 is 30,000,000 ticks.
                if (Overload && System.Diagnostics.Stopwatch.GetTimestamp() - overloadTimestamp > ClosePage)
                {
                    Overload = false;
                }
            }
        }
    }
}
