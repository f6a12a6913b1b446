/*
 * Holds three controls that BlitzerBlock creates: input gain, output gain and the auto output gain
 * switch. Each one stores its value in snapshots, links across master/slave groupings, and on
 * change calls back into the block. Input gain goes to UpdateInputGain, which recomputes the auto
 * gain. Output gain goes to UpdateOutputGain, which is ignored while auto gain is on. The switch
 * goes to EnableBlitzerDryWetMode, which decides which of the two gains reaches the DSP.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// Input gain in dB, from -40 to +40 and 0 by default. This range matches the ends of the
    /// block's INPUT_AXIS, so the interpolation stays inside the table.
    /// </summary>
    internal class BlitzerInGainRealGenericFunction : RealGenericFunction
    {
        private readonly BlitzerBlock _mMasterBlock;

        public BlitzerInGainRealGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner,
                                                 BlitzerBlock masterBlock)
            : base(DefaultValue, -40, 40, Double.NaN, Double.NaN)
        {
            _mMasterBlock = masterBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsGain,
                                                         StandardLegends.FxInputGainLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN,
                                                         0.1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                         new OffsetRealSnapshotStorageGenericStorage(this, _mMasterBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            _mMasterBlock.UpdateInputGain();
        }
    }

    /// <summary>
    /// Manual output gain in dB, from -24 to +24 and 0 by default. The block can also force its
    /// display, or set its value, to the computed auto gain.
    /// </summary>
    internal class BlitzerOutputGainRealGenericFunction : RealGenericFunction
    {
        private readonly BlitzerBlock mMasterBlock;

        public BlitzerOutputGainRealGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
            : base(DefaultValue, -24, 24, Double.NaN, Double.NaN)
        {
            mMasterBlock = masterBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner,
                                                            DisplayAs.DisplayAsGain, StandardLegends.FxOutputGainLegends,
                                                            this, false, ScaleType.Linear, Double.NaN, Double.NaN,
                                                            0.1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                         new OffsetRealSnapshotStorageGenericStorage(this, mMasterBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            mMasterBlock.UpdateOutputGain();
        }
    }

    /// <summary>
    /// On/off switch for auto output gain, off by default. It also holds the last gain the block
    /// computed.
    /// </summary>
    internal class BlitzerAutoOutputGainEnableBoolGenericFunction : BoolGenericFunction
    {
        private readonly BlitzerBlock mMasterBlock;
        public BlitzerAutoOutputGainEnableBoolGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular,
                                                               int innerAssigner, BlitzerBlock masterBlock)
            : base(BoolValueEventArgs.False)
        {
            mMasterBlock = masterBlock;

            SetFunctions(new SwitchGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner,
                                                               StandardLegends.DynAutoMakeUpGainLegends, this),
                         new SnapshotStorageGenericStorage(this, mMasterBlock.AutoSection),
                         new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The output gain the block last calculated from its input gain and ratio; it is recorded
        /// whether or not auto output gain is on.
        /// </summary>
        public double AutoOutputGainValue { get; private set; }

        /// <summary>
        /// Called by the block on every recompute, whether the switch is on or off.
        /// </summary>
        public void SetAutoOutputGainValue(double outputGainDb)
        {
            AutoOutputGainValue = outputGainDb;
        }

        /// <summary>
        /// Hands the new switch state to the block, which then sends either the computed gain or
        /// the manual knob value to the DSP.
        /// </summary>
        protected override void UpdateHardware()
        {
            mMasterBlock.EnableBlitzerDryWetMode();
        }
    }
   
}
