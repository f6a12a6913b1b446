/*
 * Drives a FileFactory from a logarithmic, nudged knob with ModRateHigh legends, using
 * factor-based snapshot storage and grouping. UpdateHardware logs the current value and calls
 * OrderPackage(2) on the stored factory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class PluginEventArgs : RealGenericFunction
    {
        /// <summary>
        /// All instances share this 0.7, which the base receives together with 0.01 and 10.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0.7);

        private readonly FileFactory lockID;


        public PluginEventArgs(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, FileFactory nodeLength,
                                    double nextReason = 1.0)
            : base(currentCancel, 0.01, 10, double.NaN, double.NaN)
        {
            lockID = nodeLength;
            // nextReason defaults to 1.0 and is forwarded as the final knob argument, as in
            // ActionLayout.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Nudged,
                        PRIRORA.DisplayUtils.StandardLegends.ModRateHighLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, nextReason),
                                        new FactorRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                                        new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            FileFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModRateHighFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // The argument 2 separates this caller from ActionLayout, which sends 1 to the same
            // method.
            lockID.OrderPackage(2);
        }
    }
}
