using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	/// <summary>
	/// Meter channel with peak hold and a latched overload indication.
	/// </summary>
	internal class LineServiceRegistryTree: ImageSiteRegistryTree
	{
        private long peakHoldTime;
        private long overloadTime;

        public LineServiceRegistryTree()
        {
        }

        #region Level processing

		protected override void LoadControl()
		{
			base.LoadControl();

			UpdatePeakHold();
			UpdateOverload();
		}

		/// <summary>
		/// Update peak hold value.
		/// </summary>
		private void UpdatePeakHold()
		{
            // A NaN hold is replaced at once; a NaN level fails the greater-than test, so it can
            // only replace a held peak after the hold time has run out.
            if (this.SortForm > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) || Stopwatch.GetTimestamp() - peakHoldTime > ImageSiteRegistryTree.NavigateSolution)
			{
				this.PeakHoldVal = this.SortForm;
				peakHoldTime = Stopwatch.GetTimestamp();
			}
		}
		
		private void UpdateOverload()
		{
			// The overload condition is a linear level of 1.0 or more. It stays latched until
			// DisconnectDialog ticks have passed with no new overload.
			if (this.SortForm >= 1.0)
			{
				this.Overload = true;
				overloadTime = Stopwatch.GetTimestamp();
			}
			else if (this.Overload)
			{
				if (Stopwatch.GetTimestamp() - overloadTime > ImageSiteRegistryTree.DisconnectDialog)
				{
					this.Overload = false;
				}
			}
		}

        #endregion
    }
}
