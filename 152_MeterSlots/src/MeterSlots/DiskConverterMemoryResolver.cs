using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <inheritdoc />
    /// <summary>
    ///     Implements a variation of peak hold (for meter slots) with a peak hold and return
    ///     properties configured through <see cref="T:PRIRORA.MeterSlotsLib.MeterSettings" />, but
    ///     avoiding overload
    ///     detection.
    /// </summary>
    /// <seealso cref="ImageLoaderMemoryResolver" />
    internal class DiskConverterMemoryResolver : ImageLoaderMemoryResolver
    {
        /// <inheritdoc />
        public DiskConverterMemoryResolver()
        {
        }

        #region Private fields
        private long peakHoldTimestamp;
        #endregion

        /// <inheritdoc />
        /// <summary>
        ///     Implements a peak hold temporal domain procedure.
        /// </summary>
        protected override void OnSlotValSet()
        {
            base.OnSlotValSet();
            // Only the peak is tracked here; this class never changes Overload.
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) UpdatePeakHold();
        }

        /// <summary>
        ///     Handles the <see cref="ImageLoaderMemoryResolver.PeakHoldVal" />
        ///     logic based on whether the slot value is above the current peak hold value or whether
        ///     the hold interval has elapsed.
        /// </summary>
        private void UpdatePeakHold()
        {
            // The peak rises instantly and drops to the current value only after the hold elapses.
            // The hold restarts whenever the peak is written.
            if (JoinMemory > PeakHoldVal ||
                Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
            {
                PeakHoldVal = JoinMemory;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
