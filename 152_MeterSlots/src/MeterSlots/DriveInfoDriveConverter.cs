using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
	class DriveInfoDriveConverter
		: ConfigQueueDriveConverter
	{
		long peakHoldElapsedTicks;

		public DriveInfoDriveConverter()
		{
		}

		public override void ReplacePage(double pageHeight, double currentHeight, double minOffset)
		{
			base.ReplacePage(pageHeight, currentHeight, minOffset);

			if (!this.ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal))
				this.UpdatePeakHold(currentHeight);
		}

		protected void UpdatePeakHold(double pageHeight)
		{
			// Unlike the other converter, a NaN hold is not tested here, so it is replaced only
			// once the hold time expires.
			if (this.SlotVal > this.PeakHoldVal ||
				(Stopwatch.GetTimestamp() - this.peakHoldElapsedTicks) > CopyCondition(pageHeight))
			{
				this.PeakHoldVal = this.SlotVal;
				this.peakHoldElapsedTicks = Stopwatch.GetTimestamp();
			}
		}
	}
}
