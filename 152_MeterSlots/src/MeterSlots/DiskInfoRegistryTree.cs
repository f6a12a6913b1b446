/*
 * Adds a peak hold to the base channel. Each time the current level is set, the base class calls
 * LoadControl, which raises the held peak to a higher level. Once NavigateSolution's stopwatch
 * ticks have passed since the last update, it replaces the held peak with the current level.
 */
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Meter channel with peak hold.
	/// </summary>
	internal class DiskInfoRegistryTree: ImageSiteRegistryTree
	{
        private long peakHoldTime;
        #region Level processing

        public DiskInfoRegistryTree()
		{
        }

        protected override void LoadControl()
		{
			base.LoadControl();

			UpdatePeakHold();
        }

		/// <summary>
		/// Update peak hold value.
		/// </summary>
		private void UpdatePeakHold()
		{
            if (this.SortForm > this.PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTime > ImageSiteRegistryTree.NavigateSolution)
			{
				this.PeakHoldVal = this.SortForm;
				peakHoldTime = Stopwatch.GetTimestamp();
			}
		}

        #endregion
    }
}
