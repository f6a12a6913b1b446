/*
 * Supplies the switch base class with a fixed signed percentage delta for the pressing surface. It
 * also checks incoming prepare data: DeltaPrepareEventArgs is accepted silently, and so is a plain
 * PrepareEventArgs with valid input and output; anything else is traced as an error.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    public class DeltaToDeltaSwitch : RealToDeltaSwitchBase
    {
        private int deltaPercentage;

        public DeltaToDeltaSwitch(FunctionId realFunctionId, string switchFunctionName, int deltaPercentage, string[] switchFunctionLegends = null) : base(realFunctionId, switchFunctionName, switchFunctionLegends)
        {
            // A zero percentage is rejected by assertion here only; the DeltaPercentage setter
            // does not repeat the check.
            PriroraAssert.Assert(deltaPercentage != 0, "deltaPercentage is zero");
            DeltaPercentage = deltaPercentage;
        }

        public int DeltaPercentage
        {
            get => deltaPercentage;
            set => deltaPercentage = value;
        }

        protected override void ApplyControlPrepareData(PrepareEventArgs e)
        {
            if (e is DeltaPrepareEventArgs)
            {
                return;
            }

            // Null input also reaches the trace, because e?.GetType() then yields null, which
            // differs from typeof(PrepareEventArgs).
            if (e?.GetType() != typeof(PrepareEventArgs) || e.OutputValid != OutputValidity.OutputValid ||
                e.InputValid != InputValidity.InputValid)
            {
                s_trace.TraceEvent(TraceEventType.Error, "Expected DeltaPrepareEventArgs, got " + e?.GetType());
            }
        }

        protected override ValueEventArgs GetSwitchActionValue(short surfaceId)
        {
            // Example: a DeltaPercentage of -5 yields the arguments -5, 100 and 5, plus the
            // surface id.
            return new DeltaValueEventArgs(DeltaPercentage, 100, Math.Abs(DeltaPercentage), surfaceId);
        }
    }
}
