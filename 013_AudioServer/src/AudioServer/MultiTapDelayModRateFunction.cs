using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// Handles slider control for Mod Rate on Multi Tap.
    /// </summary>
    internal class MultiTapDelayModRateFunction : RealGenericFunction
    {
        private readonly MultiTapDelay multiTapDelay;
        private readonly int tapIndex;

        /// <summary>
        /// Creates a slider for Mod Rate on the Multi Tap.
        /// </summary>
        /// <param name="assignerLabel">The assigner label for the slider.</param>
        /// <param name="hardwareReasonCode">The reason code for the hardware.</param>
        /// <param name="regularity">The assigner regularity for the slider.</param>
        /// <param name="assignerReasonCode">A reason-code for assigner functions.</param>
        /// <param name="parent">The MultiTapDelay that created the control.</param>
        /// <param name="hardwareName">Name of the component for the hardware.</param>
        public MultiTapDelayModRateFunction(string assignerLabel, int hardwareReasonCode, AssignerRegularity regularity,
            int assignerReasonCode, MultiTapDelay parent, string hardwareName)
            : base(modulationRateToken, 0.01, 10.0, double.NaN, double.NaN, false)
        {
            multiTapDelay = parent;

            string[] modRateLegends = StandardLegends.ModRateLegends;
            string[] allowedCategories = new string[modRateLegends.Length + 1];
            // The category list has one more entry than the legends: the first legend on its own,
            // then every legend with the hardware name appended. With three legends this gives
            // four categories. It needs at least one legend, or indexing entry zero throws.
            allowedCategories[0] = modRateLegends[0];

            for (int i = 0; i < modRateLegends.Length; i++)
                allowedCategories[i + 1] = modRateLegends[i] + hardwareName;

            // The knob is linear and independent of linking. Its value is stored in the parent's
            // snapshot auto section and linked between master and slave.
            SetFunctions(new KnobGenericAssignerFunction(assignerLabel, regularity, hardwareReasonCode, assignerReasonCode,
                    DisplayAs.Float, allowedCategories, this, false, ScaleType.Linear,
                    double.NaN, double.NaN, 0.4, DisplayUnits.DefinedByBaseClass,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent),
                new SnapshotStorageGenericStorage(this, multiTapDelay.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));

            // The reason code is shifted down by one, so reason code 1 addresses tap 0.
            tapIndex = assignerReasonCode - 1;
        }

        /// <summary>
        /// This single static value of 0.1 is the starting value for every instance. Its range is
        /// 0.01 to 10.0, as set in the base call.
        /// </summary>
        private static readonly RealValueEventArgs modulationRateToken = new RealValueEventArgs(0.1);

        /// <summary>
        /// Triggered by the Value property being set and sends a command to set the value on the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            MultiTapDelay.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "MultiTapDelayModRateFunction: Update Hardware called with value {0}",
                CurrentRealValue);

            // The hardware is reached through the parent for this tap only. The value itself is
            // not passed here, only logged above.
            multiTapDelay.AttachToolbox(tapIndex);
        }
    }
}
