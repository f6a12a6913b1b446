/*
 * Links a linear knob labelled "HiTn"/"Hi Tone" to an OutlineCollection. The constructor registers
 * offset-based snapshot storage keyed by the collection's AutoSection, and offset-based grouping.
 * UpdateHardware logs the current value and calls DeployOutline on the collection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class DockingPaneSet : RealGenericFunction
    {
        /// <summary>
        /// These legend strings go to the knob assigner in place of a StandardLegends set.
        /// </summary>
        private static readonly string[] childSession = { "HiTn", "Hi Tone" };

        /// <summary>
        /// Instances share a single 50, which sits midway between the 0 and 100 given to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        private readonly OutlineCollection optionsAvailable;


        public DockingPaneSet(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            optionsAvailable = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, childSession, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarToneHighFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            optionsAvailable.DeployOutline();
        }
    }
}
