/*
 * Defines a real-valued generic function with default 0, the pair 0 and 200 and a threshold
 * (default 1) passed to the base. It registers a knob with StandardLegends.FxDelayLegends,
 * offset-based storage and offset-relative grouping. Each hardware update forces any value
 * strictly between 0 and the threshold to 0, then calls SplitNetwork on the held RegistryStream.
 */
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class LineSite : RealGenericFunction
    {
        // Constants
        private static RealValueEventArgs currentCancel = new RealValueEventArgs(0);

        // Fields
        private RegistryStream captionDisposed;
        private double filterMapAndcurrentKeywords;

        // Constructors
        public LineSite(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, RegistryStream nodeLength, double nextReason = 1) : base(currentCancel, 0, 200, nextReason, double.NaN, false)
        {
            captionDisposed = nodeLength;
            filterMapAndcurrentKeywords = nextReason;

            // The constructor takes the int before the AssignerRegularity, unlike its siblings, so
            // the knob call swaps them back into the regularity-then-int order the other knobs
            // use.
            SetFunctions(
                      new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.NumericInteger2, StandardLegends.FxDelayLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Created, KnobGenericAssignerFunction.LinkBehaviour.LimitRelativeValueRange),
                      new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                      new OffsetRelativeMasterSlaveGenericGrouping(this)
                      );
        }

        // Methods
        private void QuoteStream() { }

        protected override void UpdateHardware()
        {
            ((TraceSource)RegistryStream.rootFont).TraceEvent(TraceEventType.Verbose, 0, "PitchShifterDelayFunction: Update Hardware called with value {0}", CurrentRealValue);

            // If the new delay is less than one sample, set it to 0 and use pitch shift only.
            if (CurrentRealValue.RealValue < filterMapAndcurrentKeywords && CurrentRealValue.RealValue > 0)
            {
                // With the default threshold of 1, a value of 0.4 becomes 0 here, while 0, 1 and
                // 1.5 are left unchanged because both comparisons are strict.
                SetValue(new RealValueEventArgs(0), false, FunctionNewValueOrigin.ExternalProgram);
            }
            captionDisposed.SplitNetwork();
        }
    }
}
