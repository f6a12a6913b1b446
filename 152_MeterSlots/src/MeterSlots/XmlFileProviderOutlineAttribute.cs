/*
 * Meter slot variant that tracks only a peak-hold level on each value change. The peak follows any
 * higher value at once and falls only after the configured hold time has passed.
 */
using PRIRORA.MeterSlotsLib;
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	internal class XmlFileProviderOutlineAttribute : TeltanexInfoOutlineAttribute
	{
		private long peakHoldTimestamp;

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			if (!base.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				UpdatePeakHold();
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
	}
}
