/*
 * Meter slot with peak hold and an overload latch; Update lets the base store the value, then
 * refreshes each of the two unless its ManuallyUpdatedFields flag is set, so callers can drive
 * either one directly.
 */
using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	class PeakOverloadMeterSlot
		: MeterSlot
	{
		protected const double sequenceLimit = 1.0;
		long peakHoldElapsedTicks;
		long overloadElapsedTicks;

		public PeakOverloadMeterSlot()
		{
		}

		public override void Update(double slotVal, double peakHoldDuration, double overloadDuration)
		{
			base.Update(slotVal, peakHoldDuration, overloadDuration);

			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
				this.UpdatePeakHold(peakHoldDuration);
			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
				this.UpdateOverload(overloadDuration);
		}

		protected void UpdatePeakHold(double holdDuration)
		{
			// The peak is replaced when the new value exceeds it, when it is NaN, or when it is
			// held longer than holdDuration seconds, and each replacement restarts the hold timer.
			if (this.SlotVal > this.PeakHoldVal || double.IsNaN(this.PeakHoldVal) ||
				(Stopwatch.GetTimestamp() - this.peakHoldElapsedTicks) > SecondsToTicks(holdDuration))
			{
				this.PeakHoldVal = this.SlotVal;
				this.peakHoldElapsedTicks = Stopwatch.GetTimestamp();
			}
		}

		protected void UpdateOverload(double holdDuration)
		{
			// Every value at or above 1.0 restamps the timer, so Overload clears only once
			// holdDuration seconds pass with no such value.
			if (this.SlotVal >= 1.0)
			{
				this.Overload = true;
				this.overloadElapsedTicks = Stopwatch.GetTimestamp();
			}
			else if (this.Overload && (Stopwatch.GetTimestamp() - this.overloadElapsedTicks) > SecondsToTicks(holdDuration))
			{
				this.Overload = false;
			}
		}
	}
}
