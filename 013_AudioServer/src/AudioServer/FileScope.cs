/*
 * Defines a real-valued knob parameter limited to 20–500 and defaulting to 20, shown on a
 * log-frequency scale with high-pass legends. Its snapshot storage and master/slave grouping are
 * both the factor kind. Each hardware update is traced and then handed to the owning block's
 * EditNode.
 */
using System;

using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class FileScope : RealGenericFunction
    {
        /// <summary>
        /// Block given at construction; UpdateHardware forwards every value change to it.
        /// </summary>
        ActivityHelper block;

        public FileScope(string name, int regular, AssignerRegularity regularity, int subIndex, ActivityHelper reverbBlock) :
            base(defaultValue, 20.0, 500.0, Double.NaN, Double.NaN, false)
        {
            block = reverbBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                DisplayAs.KnobFreqLog10, PRIRORA.DisplayUtils.StandardLegends.HpfFreqLegends, this, false,
                ScaleType.Absolute, Double.NaN, Double.NaN, 1.0, DisplayUnits.AlsoFractions), new FactorRealSnapshotStorageGenericStorage(this, reverbBlock.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This is static readonly, so it is initialised before any instance exists even though it
        /// is declared below the constructor, and base therefore receives 20.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(20);

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "ReverbDegenHpfFreqFunction: Update Hardware called with value {0}",
                                       CurrentRealValue);

            block.EditNode();
        }
    }
}
