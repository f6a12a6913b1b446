/*
 * Defines a real-valued generic function with default 0 and the pair -90 and 90 passed to the
 * base. It registers a signed knob with StandardLegends.FeedbackLegends, an offset-based snapshot
 * storage and an offset-relative master-slave grouping, all tied to this instance. Each hardware
 * update traces the current value at verbose level and then calls DetachCommand on the stored
 * TreeNodeContext.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DirectoryLoader : RealGenericFunction
    {
        // Constants
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0);

        // Fields
        private readonly TreeNodeContext captionDisposed;

        // Constructors
        public DirectoryLoader(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, TreeNodeContext nodeLength) : base(currentCancel, -90, 90, double.NaN, double.NaN, false)
        {
            // Must be assigned before SetFunctions, which reads AutoSection from this field.
            captionDisposed = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.NumericSigned1, StandardLegends.FeedbackLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new OffsetRealSnapshotStorageGenericStorage(this, captionDisposed.AutoSection),
                      new OffsetRelativeMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ((TraceSource)TreeNodeContext.rootFont).TraceEvent(TraceEventType.Verbose, 0, "PingPongDelayFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            captionDisposed.DetachCommand();
        }
    }
}
