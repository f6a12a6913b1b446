/*
 * Ties a linear knob labelled by the inline legends "BMix" and "Band Mix" to a FileFactory. The
 * constructor registers it with offset-based snapshot storage and grouping. Each time
 * UpdateHardware runs, it logs the current value and calls ChangeMenuItem on the stored target.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class BookmarkSettings : RealGenericFunction
    {
        /// <summary>
        /// All instances share this value; 50 lies midway between the 0 and 100 handed to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        private readonly FileFactory lockID;


        public BookmarkSettings(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, FileFactory nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            lockID = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, new[] { "BMix", "Band Mix" }, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            FileFactory.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusBandSplitBandMixFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // Only ChangeMenuItem is called, and the current value is not passed with it.
            lockID.ChangeMenuItem();
        }
    }
}
