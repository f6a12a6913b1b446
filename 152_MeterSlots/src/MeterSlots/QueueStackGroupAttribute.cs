/*
 * Tracks a slot's peak hold value and an overload flag, both recomputed from the new slot value
 * each time OnSlotValChanged fires unless their own manual flag is set.
 */
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	using PRIRORA.MeterSlotsLib;


	internal class QueueStackGroupAttribute : ServerResolverGroupAttribute
	{
		private long peakHoldTimestamp;

		private long overloadTimestamp;

		public QueueStackGroupAttribute()
		{
		}

		protected override void OnSlotValChanged()
		{
			base.OnSlotValChanged();
			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				UpdatePeakHold();
			}
			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
			{
				UpdateOverload();
			}
		}

		private void UpdatePeakHold()
		{
			if (UpdateBitmap > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
			{
				PeakHoldVal = UpdateBitmap;
				peakHoldTimestamp = Stopwatch.GetTimestamp();
			}
		}

		private void UpdateOverload()
		{
			// Any value of 1 or more sets the flag and restarts its hold timer.
			if (UpdateBitmap >= 1d)
			{
				Overload = true;
				overloadTimestamp = Stopwatch.GetTimestamp();
				return;
			}
			// Below 1, the flag clears only once the overload hold time has passed since the last
			// value at or above 1.
			if (Overload && Stopwatch.GetTimestamp() - overloadTimestamp > OverloadHoldTicks)
			Overload = false;
		}
	}
}
