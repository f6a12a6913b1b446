/*
 * Defines a real-valued frequency knob from 500 to 22000 that defaults to its upper bound, 22000,
 * on a log-frequency scale with low-pass legends. Snapshot storage and grouping are the factor
 * kinds. Each hardware update is traced and forwarded to the owning block's GenerateView.
 */
using System;

using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class MethodHelper : RealGenericFunction
    {
        ActivityHelper block;

        public MethodHelper(string name, int regular, AssignerRegularity regularity, int subIndex, ActivityHelper reverbBlock) :
            base(defaultValue, 500.0, 22000.0, Double.NaN, Double.NaN, false)
        {
            block = reverbBlock;

            // This knob uses ScaleType.Absolute, whereas the gate's low-pass knob in
            // ReferenceTable uses ScaleType.Relative with the same legends.
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                DisplayAs.KnobFreqLog10, PRIRORA.DisplayUtils.StandardLegends.LpfFreqLegends, this, false,
                ScaleType.Absolute, Double.NaN, Double.NaN, 1.0, DisplayUnits.AlsoFractions), new FactorRealSnapshotStorageGenericStorage(this, reverbBlock.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(22000.0);

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "ReverbDegenLpfFreqFunction: Update Hardware called with value {0}",
                                       CurrentRealValue);

            block.GenerateView();
        }
    }
}
