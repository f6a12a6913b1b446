/*
 * Keeps a peak-hold value for a meter without overload tracking: each new level raises the peak at
 * once, or replaces it once the hold span since the last capture has passed.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class ContextCollectionDirectoryManager : MenuProviderDirectoryManager
    {
        private long captionID;

        public ContextCollectionDirectoryManager()
        {
        }

        protected override void DeployMenu()
        {
            base.DeployMenu();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                PublishPartition();
            }
        }

        private void PublishPartition()
        {
            // Timestamp is taken only when the peak is replaced, so the hold counts from the last
            // capture.
            if (ViewPlugin > PeakHoldVal || Stopwatch.GetTimestamp() - captionID > QuoteProject)
            {
                PeakHoldVal = ViewPlugin;
                captionID = Stopwatch.GetTimestamp();
            }
        }
    }
}
