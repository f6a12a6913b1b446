/*
 * Updates a meter's peak-hold value and overload flag each time a new level arrives, skipping any
 * field flagged as manually updated. The peak rises at once and falls to the current level only
 * after the hold span expires. Overload latches on any level at or above 1.0 and clears once the
 * overload hold span passes with no such level.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    internal class BuilderLayoutDirectoryManager : MenuProviderDirectoryManager
    {
        private long captionID;

        private long firstAddress;

        public BuilderLayoutDirectoryManager()
        {
        }

        /// <inheritdoc />
        protected override void DeployMenu()
        {
            base.DeployMenu();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
            {
                PublishPartition();
            }

            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
            {
                RemoveTeltanex();
            }
        }

        private void PublishPartition()
        {
            // Peak is replaced when the level beats it or the hold has expired, e.g. peak 0.8 then
            // level 0.5 keeps 0.8 until the hold elapses, then becomes 0.5 and restarts the timer.
            if (ViewPlugin > PeakHoldVal || Stopwatch.GetTimestamp() - captionID > QuoteProject)
            {
                PeakHoldVal = ViewPlugin;
                captionID = Stopwatch.GetTimestamp();
            }
        }

        private void RemoveTeltanex()
        {
            // Every level at or over 1.0 restarts the timer, so clearing counts from the last
            // overloaded level.
            if (ViewPlugin >= 1d)
            {
                Overload = true;
                firstAddress = Stopwatch.GetTimestamp();
                return;
            }

            if (Overload && Stopwatch.GetTimestamp() - firstAddress > CleanNetwork)
            {
                Overload = false;
            }
        }
    }
}
