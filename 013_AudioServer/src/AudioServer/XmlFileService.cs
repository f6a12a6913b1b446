/*
 * Defines a real-valued generic function whose default of 100 equals the larger of the 0 and 100
 * pair passed to the base. It registers a signed knob with StandardLegends.FxMixLegends,
 * offset-based snapshot storage and offset-relative grouping. Each hardware update writes a
 * verbose trace of the current value, then calls ExitStub on the held TreeNodeContext.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileService : RealGenericFunction
    {
        // Constants
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(100);

        // Fields
        private readonly TreeNodeContext captionDisposed;

        // Constructors
        public XmlFileService(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, TreeNodeContext nodeLength) : base(currentCancel, 0, 100, double.NaN, double.NaN, false)
        {
            // Must be set before SetFunctions, which takes AutoSection from this field for the
            // storage.
            captionDisposed = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.NumericSigned1, StandardLegends.FxMixLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new OffsetRealSnapshotStorageGenericStorage(this, captionDisposed.AutoSection),
                      new OffsetRelativeMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }
        protected override void UpdateHardware()
        {
            ((TraceSource)TreeNodeContext.rootFont).TraceEvent(TraceEventType.Verbose, 0, "PingPongDelayMixFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            captionDisposed.ExitStub();
        }
    }
}
