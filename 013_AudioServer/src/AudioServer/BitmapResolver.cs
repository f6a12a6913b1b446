/*
 * Controls an output gain as a real value that starts at 0, with -10, 10 and two NaN values passed
 * to the base constructor. The constructor wires a knob assigner with FX output gain legends,
 * linear scale and decibel units, plus snapshot storage and offset-relative grouping tied to the
 * given PathDictionary's AutoSection. When the framework calls UpdateHardware, the current value
 * is traced and CloseDockingPane is called on that PathDictionary.
 */
using System.Diagnostics;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;
using PRIRORA.Project;

namespace AudioServer
{
    // Represents the output gain controller for the MEQ
    internal class BitmapResolver : RealGenericFunction
    {
        /// <summary>
        /// A single static start value of 0, shared by every instance.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(0);

        private readonly PathDictionary captionDisposed;

        public BitmapResolver(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, PathDictionary nodeLength)
            : base(currentCancel, -10, 10, double.NaN, double.NaN)
        {
            // Kept so UpdateHardware can reach the same PathDictionary whose AutoSection backs
            // snapshot storage.
            captionDisposed = nodeLength;

            SetFunctions(new KnobGenericAssignerFunction(queryHeader, currentKeywords, firstUserData, timerMap,
                                                         DisplayAs.Control, StandardLegends.FxOutputGainLegends, this, false, ScaleType.Linear,
                                                         double.NaN, double.NaN, 1, DisplayUnits.Decibel),
                         new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this, null)); 
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// Updates the hardware with the new group state.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Traces at Verbose level before the hardware call.
            TeltanexFactory.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            captionDisposed.CloseDockingPane();
        }
    }
}
