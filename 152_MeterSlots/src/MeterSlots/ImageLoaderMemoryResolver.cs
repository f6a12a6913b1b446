using System.Diagnostics;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.MeterSlotsLib
{
    /// <summary>
    ///     ImageLoaderMemoryResolver is the base for the peak hold variations (for peak meters or
    ///     meter slots). It stores the slot value, the peak hold value and the overload state, and
    ///     derives the hold times from <see cref="MeterSettings" />.
    /// </summary>
    internal class ImageLoaderMemoryResolver
    {
        /// <summary>
        ///     Gets or sets a value indicating whether manual updates should be performed to certain
        ///     fields.
        /// </summary>
        /// <value>
        ///     A value of type <see cref="ManuallyUpdatedFields" />, indicating whether manual updates
        ///     should performed to certain fields.
        /// </value>
        public ManuallyUpdatedFields ManuallyUpdatedFields
        {
            get => manuallyUpdatedFields;
            set => manuallyUpdatedFields = value;
        }

        #region Private fields
        /// <summary>
        /// NaN marks no reading yet. Comparisons with NaN are false, so it never counts as a new
        /// peak or as full scale.
        /// </summary>
        private double slotVal = double.NaN;
        private double peakHoldVal;

        private bool overload;

        private ManuallyUpdatedFields manuallyUpdatedFields;
        #endregion

        #region Constants
        /// <summary>
        ///     Holds the value double.NaN to initialize meter settlements values.
        /// </summary>
        public const double lastUri = double.NaN;
        #endregion

        /// <summary>
        /// A PeakHoldDuration of 11 is treated as hold forever rather than as eleven seconds.
        /// </summary>
        protected static bool IsPeakHoldInfinite =>
            Singleton<MeterSettings>.Instance.PeakHoldDuration == 11;

        /// <summary>
        /// Seconds times Stopwatch ticks per second, e.g. 2 s at a frequency of 10,000,000 gives
        /// 20,000,000 ticks. Forever uses int.MaxValue seconds, about 68 years, so the hold never
        /// elapses in practice.
        /// </summary>
        protected static double PeakHoldTicks =>
            Stopwatch.Frequency *
            (IsPeakHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.PeakHoldDuration);

        /// <summary>
        /// An OverloadHoldDuration of 61 is treated as hold forever, like the peak case.
        /// </summary>
        protected static bool IsOverloadHoldInfinite =>
            Singleton<MeterSettings>.Instance.OverloadHoldDuration ==
            61;

        protected static double OverloadHoldTicks =>
            Stopwatch.Frequency *
            (IsOverloadHoldInfinite ? int.MaxValue : Singleton<MeterSettings>.Instance.OverloadHoldDuration);

        /// <summary>
        ///     Gets or sets the slot value.
        /// </summary>
        /// <value>The level as a power reference.</value>
        public double JoinMemory
        {
            get => slotVal;
            internal set
            {
                // When the slot value is manual, the new value is dropped but the hook still runs.
                // Peak and overload are then re-evaluated against the stored value.
                if (!ManuallyUpdatedFields.HasFlag(ManuallyUpdatedFields.SlotVal)) slotVal = value;

                OnSlotValSet();
            }
        }

        /// <summary>
        ///     Gets or sets the peak hold value.
        /// </summary>
        /// <value>Alike <see cref="JoinMemory" />, but this time reporting the peak hold value.</value>
        public double PeakHoldVal
        {
            get => peakHoldVal;
            internal set => peakHoldVal = value;
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the peak hold algorithm is in overload mode.
        /// </summary>
        /// <value>A value of <c>true</c> if is in overload mode, <c>false</c> otherwise.</value>
        public bool Overload
        {
            get => overload;
            internal set => overload = value;
        }

        /// <summary>
        ///     Hooks to perform processing as a result of a new setting.
        /// </summary>
        protected virtual void OnSlotValSet()
        {
        }

        /// <summary>
        ///     Resets the peak (meter slots) operator.
        /// </summary>
        public void SaveView()
        {
            // Goes through the setter, so a manual slot value is not reset and the hold logic
            // still runs.
            JoinMemory = lastUri;
        }
    }
}
