/*
 * Keeps a timed peak hold for a meter slot: each update lets the base class store the value, then,
 * unless the peak hold is set manually, raises the held peak or drops it to the current value once
 * the hold time has passed.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
	class VectorDesignerActivityQueue : PackageStackActivityQueue
	{
		/// <summary>
		/// Stopwatch timestamp of the last peak hold change.
		/// </summary>
		long currentKeywords;  // PKHoldTime

		/// <summary>
		/// Initializes a new instance of the <see cref="VectorDesignerActivityQueue"/> class.
		/// </summary>
		public VectorDesignerActivityQueue()
			: base()
		{
		}

		/// <summary>
		/// Updates relevant fields.
		/// </summary>
		public override void ClearView(double queryHeader, double currentKeywords, double firstUserData)
		{
			base.ClearView(queryHeader, currentKeywords, firstUserData);

			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				ClearStore(currentKeywords);
			}
		}



		protected void ClearStore(double queryHeader)
		{
			var now = Stopwatch.GetTimestamp();
			// The hold time in seconds is converted to Stopwatch ticks; a pseudo-infinite hold
			// becomes Int32.MaxValue seconds.
			if (this.SlotVal > this.PeakHoldVal
				|| now - this.currentKeywords > AllocateImage(queryHeader)
				)
			{
				this.PeakHoldVal = this.SlotVal;
				this.currentKeywords = now;
			}
		}
	}
}
