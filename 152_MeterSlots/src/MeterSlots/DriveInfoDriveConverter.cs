/*
 * Meter slot that adds peak hold: Update lets the base store the new value first, then refreshes
 * the held peak unless the PeakHoldVal flag marks it as set manually.
 */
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

		public override void Update(double slotVal, double peakHoldDuration, double overloadDuration)
		{
			base.Update(slotVal, peakHoldDuration, overloadDuration);

			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
				this.UpdatePeakHold(peakHoldDuration);
		}

		protected void UpdatePeakHold(double holdDuration)
		{
			// The peak is replaced when the new value exceeds it, when it is NaN, or when it is
			// older than holdDuration seconds, and each replacement restarts the hold timer.
			if (this.SlotVal > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) ||
				(Stopwatch.GetTimestamp() - this.peakHoldElapsedTicks) > SecondsToTicks(holdDuration))
			{
				this.PeakHoldVal = this.SlotVal;
				this.peakHoldElapsedTicks = Stopwatch.GetTimestamp();
			}
		}
	}
}
