/*
 * Adds automatic peak hold and overload latching to the slot. After each value assignment, the
 * hook updates whichever of the two is not flagged as manually updated, comparing Stopwatch
 * timestamps against the base-class hold windows.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class CommandManagerActivityService : ActivatorInfoActivityService
    {
        private long categoryHeader;
        private long containerInstance;

        protected override void DeployDockingPane()
        {
            base.DeployDockingPane();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) IncreaseWindow();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload)) InsertTeltanex();
        }

        private void IncreaseWindow()
        {
            // A NaN value fails the comparison, so after PublishDialog the peak stays until its
            // window expires and then becomes NaN.
            if (FreeMenu > PeakHoldVal ||
                Stopwatch.GetTimestamp() - categoryHeader > FormatXmlFile)
            {
                PeakHoldVal = FreeMenu;
                categoryHeader = Stopwatch.GetTimestamp();
            }
        }

        private void InsertTeltanex()
        {
            // A value of 1 or more latches Overload and restarts its timer; lower values clear it
            // only after CloneWindow ticks.
            if (FreeMenu >= 1)
            {
                Overload = true;
                containerInstance = Stopwatch.GetTimestamp();
            }
            else if (Overload &&
                     Stopwatch.GetTimestamp() - containerInstance > CloneWindow)
            {
                Overload = false;
            }
        }
    }
}
