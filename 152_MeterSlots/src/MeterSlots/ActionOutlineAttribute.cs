/*
 * Extends the base meter slot so that each value change refreshes a peak-hold level and an
 * overload flag. Each refresh is skipped when its manually-updated flag is set, and each compares
 * Stopwatch timestamps against hold times from the base class.
 */
using PRIRORA.MeterSlotsLib;
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	internal class ActionOutlineAttribute : TeltanexInfoOutlineAttribute
	{
		private long peakHoldTimestamp;

		private long overloadTimestamp;

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			if (!base.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				UpdatePeakHold();
			}
			if (!base.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload))
			{
				UpdateOverload();
			}
		}

		private void UpdatePeakHold()
		{
			if (CopyControl > PeakHoldVal || (double)(Stopwatch.GetTimestamp() - peakHoldTimestamp) > TeltanexInfoOutlineAttribute.PeakHoldTicks)
			{
				PeakHoldVal = CopyControl;
				peakHoldTimestamp = Stopwatch.GetTimestamp();
			}
		}

		private void UpdateOverload()
		{
			// A value of 1.0 or more sets overload and restarts its timer. The flag clears only
			// when a lower value arrives after the hold time has passed.
			if (CopyControl >= 1.0)
			{
				Overload = true;
				overloadTimestamp = Stopwatch.GetTimestamp();
			}
			else if (Overload && (double)(Stopwatch.GetTimestamp() - overloadTimestamp) > TeltanexInfoOutlineAttribute.OverloadHoldTicks)
			{
				Overload = false;
			}
		}
	}
}
