using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Handles the functionality to retrim a Multi Tap.
    /// </summary>
    internal class MultiTapDelayRetrimFunction : BoolGenericFunction
    {
        private readonly MultiTapDelay multiTapDelay;
        private readonly int tapIndex;
        private bool isMastered;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="assignerLabel">Name of the assigner for the multi tap retrim.</param>
        /// <param name="hardwareReasonCode">The hardware reason-code.</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="assignerReasonCode">The assigner reason-code.</param>
        /// <param name="initialValue">The real bool value event args to use as the basis for this function.</param>
        /// <param name="parent">The MultiTapDelay that created the control.</param>
        public MultiTapDelayRetrimFunction(string assignerLabel, int hardwareReasonCode,
            AssignerRegularity regularity, int assignerReasonCode,
            BoolValueEventArgs initialValue, MultiTapDelay parent)
            :base(initialValue, false)
        {
            // Retrim is stored in the show file, not in snapshots. It has no grouping, so it is
            // never linked between master and slave.
            SetFunctions(new SwitchGenericAssignerFunction(assignerLabel, regularity, hardwareReasonCode, assignerReasonCode,
                switchLegends, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            multiTapDelay = parent;
            // Unlike mod rate, the reason code is used as the tap index unchanged.
            tapIndex = assignerReasonCode;

            // Every instance starts not mastered.
            IsMastered = false;
        }

        private static readonly string[] switchLegends = { "IN" };


        /// <summary>
        /// Gets or sets whether a multi tap delay is mastered or not.
        /// </summary>
        public bool IsMastered
        {
            get { return isMastered; }
            // Setting this only stores the flag. It never triggers a hardware update.
            set { isMastered = value; }
        }


        /// <summary>
        /// Triggered by the Value property being set and sends a command to set the value on the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The change reaches the hardware through the parent's queue for this tap.
            multiTapDelay.CheckQueue(tapIndex);
        }
    }
}
