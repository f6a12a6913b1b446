/*
 * Connects a linear knob with FxMix legends to an OutlineCollection, with offset-based snapshot
 * storage and grouping. UpdateHardware logs the current value and calls ExitStub on the
 * collection, just as ActivityDesigner does for a BuilderType.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class TemplateProvider : RealGenericFunction
    {
        /// <summary>
        /// All instances share one 100, which equals the upper of the 0 and 100 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(100);

        private readonly OutlineCollection optionsAvailable;


        public TemplateProvider(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, OutlineCollection nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            optionsAvailable = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, PRIRORA.DisplayUtils.StandardLegends.FxMixLegends,
                        this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            OutlineCollection.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusGuitarMixFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // ExitStub is called with no arguments, so the current value is not passed.
            optionsAvailable.ExitStub();
        }
    }
}
