/*
 * Keeps a slot's peak hold value, recomputing it after each slot value change unless PeakHoldVal
 * is flagged as manually updated.
 */
using System.Diagnostics;

namespace PRIRORA.MeterSlotsLib
{
	using PRIRORA.MeterSlotsLib;


	internal class FormFactoryGroupAttribute : ServerResolverGroupAttribute
	{
		private long peakHoldTimestamp;

		public FormFactoryGroupAttribute()
		{
		}

		protected override void OnSlotValChanged()
		{
			base.OnSlotValChanged();
			if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
			{
				UpdatePeakHold();
			}
		}

		private void UpdatePeakHold()
		{
			// A higher value replaces the peak at once; otherwise the peak stays until
			// PeakHoldTicks have passed since the last capture, since a NaN value never compares
			// higher.
			if (UpdateBitmap > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
			{
				PeakHoldVal = UpdateBitmap;
				peakHoldTimestamp = Stopwatch.GetTimestamp();
			}
		}
	}
}
