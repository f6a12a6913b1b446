using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	class PeakMeterSlot
		: MeterSlot
	{
		long peakHoldElapsedTicks;

		public PeakMeterSlot()
		{
		}

		public override void Update(double pageHeight, double currentHeight, double minOffset)
		{
			base.Update(pageHeight, currentHeight, minOffset);

			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
				this.UpdatePeakHold(currentHeight);
		}

		protected void UpdatePeakHold(double pageHeight)
		{
			// A NaN hold is replaced at once; after the hold time the hold drops to the current
			// value even if that is lower.
			if (this.SlotVal > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) ||
				(Stopwatch.GetTimestamp() - this.peakHoldElapsedTicks) > SecondsToTicks(pageHeight))
			{
				this.PeakHoldVal = this.SlotVal;
				this.peakHoldElapsedTicks = Stopwatch.GetTimestamp();
			}
		}
	}
}
