/*
 * Peak-hold variant: after each value write, unless PeakHoldVal is flagged manual, the peak
 * follows the value upward and otherwise stays until OrderActivity ticks pass.
 */
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
    class StubResolverConditionSet : ConditionDictionaryConditionSet
    {
        private long dynamicColumn;
        public StubResolverConditionSet()
            : base() { }

        protected override void GenerateProject()
        {
            base.GenerateProject();

            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.PeakHoldVal))
            {
                ResolveSymbol();
            }
        }

        private void ResolveSymbol()
        {
            // NaN fails the first test, so it replaces the peak only once the hold has expired.
            if (AddXmlFile > PeakHoldVal || Stopwatch.GetTimestamp() - dynamicColumn > OrderActivity)
            {
                PeakHoldVal = AddXmlFile;
                dynamicColumn = Stopwatch.GetTimestamp();
            }
        }
    }
}
