/*
 * Defines a real-valued generic function that registers a signed knob assigner, a snapshot storage
 * and a master-slave link grouping, each given this instance. On each hardware update it writes a
 * verbose trace of the current value and then calls TestControl on the held TreeNodeContext. The
 * context is stored before SetFunctions runs because the storage is built from its AutoSection.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ClientConverter : RealGenericFunction
    {
        // Constants
        private static readonly string[] childSession = { "Ofst", "Offset", "Delay Offset" };
        /// <summary>
        /// Static, so every instance shares this one default of 50, which lies inside the 2 and 98
        /// pair given to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(50);

        // Fields
        private readonly TreeNodeContext captionDisposed;

        // Constructors
        public ClientConverter(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, TreeNodeContext nodeLength) : base(currentCancel, 2, 98, double.NaN, double.NaN, false)
        {
            captionDisposed = nodeLength;

            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.NumericSigned1, childSession, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new SnapshotStorageGenericStorage(this, captionDisposed.AutoSection),
                      new LinkToMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ((TraceSource)TreeNodeContext.rootFont).TraceEvent(TraceEventType.Verbose, 0, "PingPongDelayDelayTimeOffsetFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            captionDisposed.TestControl();
        }
    }
}
