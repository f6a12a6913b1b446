/*
 * Connects a linear knob with FxMix legends to a BuilderType. The constructor registers the knob
 * assigner, offset-based snapshot storage keyed by the target's AutoSection, and offset-based
 * grouping. UpdateHardware logs the current value and then calls ExitStub on the stored target.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class ActivityDesigner : RealGenericFunction
    {
        /// <summary>
        /// Every instance shares this single RealValueEventArgs of 100, which equals the upper of
        /// the 0 and 100 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(100);

        private readonly BuilderType childWrapper;


        public ActivityDesigner(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, BuilderType nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            childWrapper = nodeLength;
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
            BuilderType.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusVocalMixFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            // ExitStub takes no argument, so this call does not pass along the value logged above.
            childWrapper.ExitStub();
        }
    }
}
