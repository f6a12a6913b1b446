/*
 * Defines a real-valued amount knob from 0 to 100, defaulting to 50, on a log effect-amount
 * display scale. Unlike the frequency knobs in this group, it uses the offset kinds of snapshot
 * storage and relative grouping. Each hardware update is traced and then passed to the block's
 * GenerateBookmark.
 */
using System;

using PRIRORA.NetworkTypes;

using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
    class GroupDictionary : RealGenericFunction
    {
        ActivityHelper block;

        public GroupDictionary(string name, int regular, AssignerRegularity regularity, int subIndex, ActivityHelper reverbBlock) : base(defaultValue, 0.0, 100.0, Double.NaN, Double.NaN, false)
        {
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, subIndex,
                DisplayAs.KnobFxLog10, PRIRORA.DisplayUtils.StandardLegends.FxAmountLegends, this, false, ScaleType.Absolute,
                Double.NaN, Double.NaN, 1.0, DisplayUnits.AlsoFractions), 
                new OffsetRealSnapshotStorageGenericStorage(this, reverbBlock.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));

            block = reverbBlock;
        }

        /// <summary>
        /// Because this is static, it is already set when base(defaultValue, …) runs, even though
        /// it is declared after the constructor.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50.0);

        void ShowHelp()
        {
        }

        protected override void UpdateHardware()
        {
            ActivityHelper.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                                       0,
                                       "ReverbDegenAmountFunction: Update Hardware called with value {0}",
                                       CurrentRealValue);

            block.GenerateBookmark();
        }
    }
}
