/*
 * Binds one logarithmic, nudged knob with ModRateMid legends to a FileFactory. The constructor
 * registers the knob assigner, factor-based snapshot storage and factor-based grouping with the
 * base. The overridden UpdateHardware logs the current value and then calls OrderPackage(1) on the
 * stored FileFactory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class ActionLayout : RealGenericFunction
    {
        /// <summary>
        /// Every instance shares this one RealValueEventArgs holding 2.6, which the base receives
        /// together with 0.01 and 10.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(2.6);

        private readonly FileFactory lockID;


        public ActionLayout(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, FileFactory nodeLength,
                                double nextReason = 1.0)
            : base(currentCancel, 0.01, 10, double.NaN, double.NaN)
        {
            lockID = nodeLength;
            // A null nodeLength throws NullReferenceException here when AutoSection is read for
            // the storage.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Nudged,
                        PRIRORA.DisplayUtils.StandardLegends.ModRateMidLegends, this, false, ScaleType.Logarithmic, double.NaN, double.NaN, nextReason),
                        new FactorRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            FileFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModRateMidFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // No value is passed on. The 1 differs from the 2 that PluginEventArgs sends to
            // OrderPackage on the same type.
            lockID.OrderPackage(1);
        }
    }
}
