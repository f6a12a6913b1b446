using System;
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
	class PackageAttributeActivityQueue : PackageStackActivityQueue
	{
		/// <summary>
		/// Peak meter hold time.
		/// <para>Peak - peak meter hold time in seconds. Note that the value infinity is also allowed and tells to hold the peak value.</para>
		/// </summary>
		protected const double queryHeader = 1;


		long currentKeywords;  // PKHoldTime
		long firstUserData;    // OvldHoldTime


		/// <summary>
		/// Initializes a new instance of the <see cref="PackageAttributeActivityQueue"/> class.
		/// </summary>
		public PackageAttributeActivityQueue()
			: base()
		{
		}

		/// <summary>
		/// Updates relevant fields.
		/// </summary>
		public override void ClearView(double queryHeader, double currentKeywords, double firstUserData)
		{
			// Runs first so the peak and overload checks below see this call's level.
			base.ClearView(queryHeader, currentKeywords, firstUserData);

			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				ClearStore(currentKeywords);
			}

			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
			{
				CloneView(firstUserData);
			}
		}



		protected void ClearStore(double queryHeader)
		{
			var now = Stopwatch.GetTimestamp();
			// Comparisons with NaN are false, so an unset peak needs its own check to take the
			// first level.
			if (this.SlotVal > this.PeakHoldVal
				|| Double.IsNaN(this.PeakHoldVal)
				|| now - this.currentKeywords > AllocateImage(queryHeader)
			   )
			{
				this.PeakHoldVal = this.SlotVal;
				this.currentKeywords = now;
			}
		}

		protected void CloneView(double queryHeader)
		{
			// Each full-scale sample restarts the overload hold, so the flag clears only after the
			// hold time passes with no sample at or above 1.0.
			if (this.SlotVal >= 1.0)
			{
				this.Overload = true;
				this.firstUserData = Stopwatch.GetTimestamp();
			}
			else
			{
				if (this.Overload && Stopwatch.GetTimestamp() - this.firstUserData > AllocateImage(queryHeader))
				{
					this.Overload = false;
				}
			}
		}
	}
}
