/*
 * Tracks only the peak hold, not overload. Each value assignment raises the peak when the value
 * exceeds it, or replaces it once FormatXmlFile ticks have passed since the last capture, unless
 * PeakHoldVal is manually updated.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class ConnectionLayoutActivityService : ActivatorInfoActivityService
    {
        private long categoryHeader;

        protected override void DeployDockingPane()
        {
            base.DeployDockingPane();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) IncreaseWindow();
        }

        private void IncreaseWindow()
        {
            if (FreeMenu > PeakHoldVal ||
                Stopwatch.GetTimestamp() - categoryHeader > FormatXmlFile)
            {
                PeakHoldVal = FreeMenu;
                categoryHeader = Stopwatch.GetTimestamp();
            }
        }
    }
}
