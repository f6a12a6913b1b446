/*
 * Ties a linear knob with ModDepthLow legends to a FileFactory, with offset-based snapshot storage
 * and grouping. UpdateHardware logs the current value and calls SplitDrive(0) on the factory.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class OutlineResolver : RealGenericFunction
    {
        /// <summary>
        /// All instances share a single 10, which the base receives with 0 and 100.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(10);

        private readonly FileFactory lockID;


        public OutlineResolver(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, FileFactory nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            // lockID is stored before SetFunctions runs, so it is already set for anything that
            // call triggers.
            lockID = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, PRIRORA.DisplayUtils.StandardLegends.ModDepthLowLegends,
                        this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            FileFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitModDepthLowFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // Only the index travels with this call; the current value itself is not passed.
            lockID.SplitDrive(0); //Modulates the low band
        }
    }
}
