/*
 * Connects a linear knob with ModDepth legends to an OutlineCollection and registers offset-based
 * snapshot storage and grouping. UpdateHardware logs the current value and then calls SplitDrive
 * on the collection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class LineService : RealGenericFunction
    {
        /// <summary>
        /// Every instance shares this one 30, which lies between the 0 and 100 handed to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(30);

        private readonly OutlineCollection optionsAvailable;


        public LineService(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            optionsAvailable = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, PRIRORA.DisplayUtils.StandardLegends.ModDepthLegends,
                        this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarModDepthFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // This is the parameterless SplitDrive on OutlineCollection. ProjectEditor makes a
            // call of the same shape on ControlStack.
            optionsAvailable.SplitDrive();
        }
    }
}
