/*
 * Adds an overload latch to the peak hold: each value write updates the peak, then the overload
 * flag, each with its own timestamp and each skipped when its field is flagged manual.
 */
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
    class ToolbarTypeConditionSet : ConditionDictionaryConditionSet
    {
        private long dynamicColumn;
        private long descendantSelector;
        public ToolbarTypeConditionSet()
            : base() { }

        protected override void GenerateProject()
        {
            base.GenerateProject();

            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.PeakHoldVal))
            {
                ResolveSymbol();
            }

            if (!ManuallyUpdatedFields.HasFlag(PRIRORA.MeterSlotsLib.ManuallyUpdatedFields.Overload))
            {
                FormatVector();
            }
        }

        private void ResolveSymbol()
        {
            // A rise replaces the peak at once; otherwise the peak stays until OrderActivity ticks
            // have passed.
            if (AddXmlFile > PeakHoldVal || Stopwatch.GetTimestamp() - dynamicColumn > OrderActivity)
            {
                PeakHoldVal = AddXmlFile;
                dynamicColumn = Stopwatch.GetTimestamp();
            }
        }

        private void FormatVector()
        {
            // A value of 1 or more sets overload and restarts its timer; a later 0.5 keeps it set
            // until ViewDialog ticks have passed.
            if (AddXmlFile >= 1)
            {
                Overload = true;
                descendantSelector = Stopwatch.GetTimestamp();
            }
            else if (Overload && Stopwatch.GetTimestamp() - descendantSelector > ViewDialog)
            {
                Overload = false;
            }
        }
    }
}
