/*
 * Binds a linear knob with FxWidth legends to an OutlineCollection, using offset-based snapshot
 * storage and grouping. Each time UpdateHardware runs, it logs the current value and calls
 * SearchMemory on the collection.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class DriveToken : RealGenericFunction
    {
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        private readonly OutlineCollection optionsAvailable;


        public DriveToken(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            // AutoSection is read from the parameter, not from the field, because the field is
            // still unset at this point.
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, PRIRORA.DisplayUtils.StandardLegends.FxWidthLegends, this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
            // The field is assigned only after SetFunctions returns, so anything SetFunctions runs
            // during construction would find optionsAvailable null.
            optionsAvailable = nodeLength;
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarWidthFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            optionsAvailable.SearchMemory();
        }
    }
}
