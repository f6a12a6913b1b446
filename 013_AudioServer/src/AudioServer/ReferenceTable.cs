/*
 * Defines the gate's low-pass frequency knob, ranging from 20 to 20000 and defaulting to 20000,
 * shown on a log-frequency scale with relative scaling. When its value reaches hardware, it is
 * traced, and the gate block's GenerateView converts it to radians per sample for the process.
 */
using System;

using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class ReferenceTable : RealGenericFunction
    {
        PackageType block;

        public ReferenceTable(string name, int regular, AssignerRegularity regularity, int subIndex, PackageType gateBlock) :
            base(defaultValue, 20.0,20000.0, Double.NaN, Double.NaN, false)
        {
            block = gateBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                DisplayAs.KnobFreqLog10, PRIRORA.DisplayUtils.StandardLegends.LpfFreqLegends, this, false,
                ScaleType.Relative, Double.NaN, Double.NaN, 1.0, DisplayUnits.AlsoFractions), new FactorRealSnapshotStorageGenericStorage(this, gateBlock.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// 2e4 equals the upper bound, so the knob starts at its maximum. Static initialisation
        /// ensures it is set before the base constructor reads it.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(2e4);

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            PackageType.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "RackGateLpfFreqFunction: Update Hardware called with value {0}",
                                       CurrentRealValue);

            block.GenerateView();
        }
    }
}
