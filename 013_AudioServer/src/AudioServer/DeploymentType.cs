/*
 * Drives a BuilderType from a logarithmic, nudged knob with ModRate legends. The constructor
 * registers the knob with factor-based snapshot storage and grouping. UpdateHardware logs the
 * current value and calls the parameterless OrderPackage on the stored target.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class DeploymentType : RealGenericFunction
    {
        /// <summary>
        /// All objects share one 2.2 instance, which the base receives along with 0.01 and 10.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(2.2);

        private readonly BuilderType childWrapper;


        public DeploymentType(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, BuilderType nodeLength,
                            double nextReason = 1.0)
            : base(currentCancel, 0.01, 10, double.NaN, double.NaN)
        {
            childWrapper = nodeLength;
            // nextReason is 1.0 unless given and is forwarded as the knob's last argument. The
            // Factor storage and grouping go with this logarithmic knob, where the linear knobs
            // here use Offset variants.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Nudged, PRIRORA.DisplayUtils.StandardLegends.ModRateLegends, this,
                                false, ScaleType.Logarithmic, double.NaN, double.NaN, nextReason),
                                        new FactorRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                                        new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            BuilderType.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusVocalModRateFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            childWrapper.OrderPackage();
        }
    }
}
