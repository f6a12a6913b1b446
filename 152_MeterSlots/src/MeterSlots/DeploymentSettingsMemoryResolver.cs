using System.Diagnostics;
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <inheritdoc />
    /// <summary>
    ///     DeploymentSettingsMemoryResolver resolves a variation of peak hold (for peak meters or
    ///     meters, a.k.a. meter slots) with peak hold and return properties configured through
    ///     <see cref="T:PRIRORA.MeterSlotsLib.MeterSettings" />implementing all the peak hold logic.
    /// </summary>
    /// <seealso cref="ImageLoaderMemoryResolver" />
    internal class DeploymentSettingsMemoryResolver : ImageLoaderMemoryResolver
    {
        public DeploymentSettingsMemoryResolver()
        {
        }

        #region Private fields
        private long peakHoldTimestamp;
        private long overloadTimestamp;
        #endregion

        /// <inheritdoc />
        /// <summary>
        ///     Implements the peak hold and overload logic.
        /// </summary>
        protected override void OnSlotValSet()
        {
            base.OnSlotValSet();
            // Peak is updated before overload. Each step is skipped while its field is manual,
            // leaving values written elsewhere untouched.
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.PeakHoldVal)) UpdatePeakHold();
            if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.Overload)) UpdateOverload();
        }

        /// <summary>
        ///     Handles the <see cref="ImageLoaderMemoryResolver.PeakHoldVal" />
        ///     logic based on whether the slot value is above the current peak hold value or whether
        ///     the hold interval has elapsed.
        /// </summary>
        private void UpdatePeakHold()
        {
            // A higher value is taken at once. A lower one is taken only after the hold has
            // elapsed, and then it replaces the peak outright and restarts the hold.
            if (JoinMemory > PeakHoldVal ||
                Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
            {
                PeakHoldVal = JoinMemory;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }

        /// <summary>
        ///     Handles the <see cref="ImageLoaderMemoryResolver.Overload" />
        ///     logic based on the current <see cref="ImageLoaderMemoryResolver.JoinMemory" /> and the
        ///     overload hold time.
        /// </summary>
        private void UpdateOverload()
        {
            // Any value at or above full scale (1) sets the flag and restarts its hold. The flag
            // clears only after a whole hold passes with no such value.
            if (JoinMemory >= 1)
            {
                Overload = true;
                overloadTimestamp = Stopwatch.GetTimestamp();
            }
            else if (Overload && Stopwatch.GetTimestamp() - overloadTimestamp > OverloadHoldTicks)
            {
                Overload = false;
            }
        }
    }
}
