/*
 * Runs one dynamics processing block: it builds the block's controls, keeps their values in step
 * with a DSP-side BlitzerProcess, and works out an automatic output gain. Each control wrapper,
 * when its value changes, calls back into a matching Update method on the block. That method
 * writes the value to the BlitzerProcess under the cancelList lock, or does nothing while no
 * process is allocated. The BlitzerProcess is taken from the DSP engine's pool in DisposeMenu and
 * returned in SaveFunction. Changes to input gain and ratio first recompute the auto output gain
 * by table interpolation. The auto output gain switch decides whether that computed gain or the
 * manual output gain knob reaches the DSP.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace AudioServer
{
    /// <summary>
    /// The Blitzer processing block
    /// </summary>
    internal class BlitzerBlock : BitmapSettings, MemoryQueue
    {
        #region BlitzerNominalRatio enum

        /// <summary>
        /// Gives each nominal ratio two legend strings, a short form and a long form, for the
        /// per-ratio switches made in the constructor. The constructor indexes this dictionary for
        /// every value of the enum, so a ratio with no entry here throws KeyNotFoundException when
        /// a block is built.
        /// </summary>
        private static readonly Dictionary<BlitzerNominalRatio, string[]> NOMINAL_RATIO_CACHE =
            new Dictionary<BlitzerNominalRatio, string[]>
                {
                    {BlitzerNominalRatio.One, new[] {"1", "1:1"}},
                    {BlitzerNominalRatio.OneFive, new[] {"1.5", "1.5:1"}},
                    {BlitzerNominalRatio.Two, new[] {"2", "2:1"}},
                    {BlitzerNominalRatio.Three, new[] {"3", "3:1"}},
                    {BlitzerNominalRatio.Four, new[] {"4", "4:1"}},
                    {BlitzerNominalRatio.Six, new[] {"6", "6:1"}},
                    {BlitzerNominalRatio.Eight, new[] {"8", "8:1"}},
                    {BlitzerNominalRatio.Ten, new[] {"10", "10:1"}},
                    {BlitzerNominalRatio.Twenty, new[] {"20", "20:1"}},
                    {BlitzerNominalRatio.Blitz, new[] {"BLTZ", "BLITZ!"}}
                };

        #endregion

        #region Static Vars

        /// <summary>
        /// Shared by all blocks; every Update method logs the value it wrote to the DSP at Verbose
        /// level.
        /// </summary>
        private static readonly SeverityTraceSource mTraceSource = new SeverityTraceSource("BlitzerBlock");

        /// <summary>
        /// Input gain breakpoints in dB for the output gain lookup, ascending and spaced unevenly:
        /// 2.5 dB steps between -10 and +10, and 10 dB steps outside that. GetOutputGainDb relies
        /// on this order. Every row of OUTPUT_PER_RATIO must have the same 15 entries, in the same
        /// order.
        /// </summary>
        private static readonly double[] INPUT_AXIS = new[] { -40.0, -30.0, -20.0, -10.0, -7.5, -5.0, -2.5, 0.0, 2.5, 5.0, 7.5, 10.0, 20.0, 30.0, 40.0 };

        /// <summary>
        /// For each ratio, the output gain in dB to apply at each INPUT_AXIS breakpoint, matched by
        /// index. For example, at Six an input gain of 0 dB (index 7) gives 5.6 dB. GetOutputGainDb
        /// interpolates linearly between neighbouring entries.
        /// </summary>
        private static readonly Dictionary<BlitzerNominalRatio, double[]> OUTPUT_PER_RATIO =
            new Dictionary<BlitzerNominalRatio, double[]>
                {
                    {BlitzerNominalRatio.One, 
                        new[] {39.800, 29.900, 19.800, 9.800, 7.400, 4.900,
                               2.300, -0.100, -2.600, -5.100, -7.600, -10.100,
                               -18.900, -21.400, -21.400}},

                    {BlitzerNominalRatio.OneFive, 
                        new[] {39.800, 29.800, 19.900, 10.000, 7.800, 5.600,
                               3.700, 2.000, 0.500, -0.900, -2.200, -3.300,
                               -6.700, -9.100, -11.000}},

                    {BlitzerNominalRatio.Two, 
                        new[] {39.800, 29.800, 19.800, 10.800, 8.800, 7.200,
                               5.700, 4.400, 3.300, 2.200, 1.400, 0.600,
                               -2.100, -4.000, -5.700}},

                    {BlitzerNominalRatio.Three, 
                        new[] {39.800, 29.800, 20.000, 11.200, 9.400, 8.000,
                               6.700, 5.500, 4.600, 3.700, 2.900, 2.200,
                               -0.100, -2.000, -3.600}},

                    {BlitzerNominalRatio.Four, 
                        new[] {39.800, 29.900, 19.900, 10.100, 8.300, 6.900,
                               5.900, 5.000, 4.200, 3.600, 3.100, 2.600,
                               0.900, -0.500, -1.600}},

                    {BlitzerNominalRatio.Six, 
                        new[] {39.800, 29.800, 19.800, 10.000, 8.400, 7.200,
                               6.300, 5.600, 5.000, 4.600, 4.100, 3.700,
                               2.400, 1.200, 0.200}},

                    {BlitzerNominalRatio.Eight, 
                        new[] {39.800, 29.900, 19.900, 9.900, 7.400, 6.100,
                               5.300, 4.700, 4.300, 4.000, 3.700, 3.400,
                               2.600, 1.800, 1.200}},

                    {BlitzerNominalRatio.Ten, 
                        new[] {39.800, 29.900, 19.800, 9.800, 7.400, 5.300,
                               4.600, 4.100, 3.700, 3.400, 3.200, 3.000,
                               2.300, 1.800, 1.400}},

                    {BlitzerNominalRatio.Twenty, 
                        new[] {39.900, 29.800, 19.800, 9.800, 7.400, 4.800,
                               3.700, 3.200, 3.000, 2.800, 2.500, 2.400,
                               1.900, 1.500, 1.200}},

                    {BlitzerNominalRatio.Blitz, 
                        new[] {39.900, 29.900, 19.900, 9.800, 7.700, 7.200,
                               7.000, 6.800, 6.700, 6.600, 6.500, 6.300,
                               6.000, 5.800, 5.600}}
                };

        #endregion

        /// <summary>
        /// Picks the LED colour shown for a ratio. Every ratio up to and including Eight gives
        /// Orange, and anything above Eight gives Red. The ratio control and each per-ratio switch
        /// both use it.
        /// </summary>
        public static LedColourType GetColourForNominalRatio(BlitzerNominalRatio nominalRatio)
        {
            return nominalRatio <= BlitzerNominalRatio.Three
                       ? LedColourType.Orange
                       : nominalRatio <= BlitzerNominalRatio.Eight
                             ? LedColourType.Orange
                             : LedColourType.Red;
        }

        #region Types

        #region GenericFunctions

        #region Ratio

        /// <summary>
        /// The ratio selector. Its value is stored in snapshots and linked across master/slave
        /// groupings, and it keeps its assigner's base colour matched to the current ratio.
        /// </summary>
        private class BlitzerRatioGenericFunction : EnumGenericFunction<BlitzerNominalRatio>
        {
            /// <summary>
            /// A new block, or a reset block, starts at the Six ratio.
            /// </summary>
            public static readonly EnumValueEventArgs<BlitzerNominalRatio> Default = EnumValueEventArgs<BlitzerNominalRatio>.GetEnumValueEventArgs(BlitzerNominalRatio.Six);
            public readonly BlitzerBlock MasterBlock;
            public BlitzerRatioGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(Default)
            {
                MasterBlock = masterBlock;
                // Wires up the selector's parts: an enum assigner that shows the dynamics ratio
                // legends, snapshot storage in the block's AutoSection, and master/slave linking.
                SetFunctions(new EnumGenericAssignerFunction<BlitzerNominalRatio>(name, assignerRegularity, assignerRegular, innerAssigner, StandardLegends.DynRatioLegends, this, DisplayAs.DisplayAsEnum),
                             new SnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new LinkToMasterSlaveGenericGrouping(this));
                // Sets the colour for the starting ratio, because UpdateHardware only runs when
                // the value later changes.
                RefreshDependentCentreColour();
            }

            private void RefreshDependentCentreColour()
            {
                GenericAssignerFunction.SetBaseColour(GetColourForNominalRatio(CurrentEnumValue.EnumValue), true);
            }

            /// <summary>
            /// Updates the colour before sending the new ratio to the DSP. UpdateRatio also
            /// recomputes the auto output gain, since that gain depends on the ratio.
            /// </summary>
            protected override void UpdateHardware()
            {
                RefreshDependentCentreColour();
                MasterBlock.UpdateRatio();
            }
        }

        #endregion

        #region Release Time

        /// <summary>
        /// Release time control, from 50 to 1500 and 250 by default, sent to the DSP as ReleaseMs.
        /// </summary>
        private class BlitzerReleaseTimeGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerReleaseTimeGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(DefaultValue, 50, 1500, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(
                    new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsTime,
                                                    StandardLegends.DynReleaseLegends, this, false, ScaleType.Linear, Double.NaN, 500, 1,
                                                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                    new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                    new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(250.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateRelease();
            }
        }

        #endregion

        #region Attack Modification Amount

        /// <summary>
        /// Attack modification control, from 1.0 to 11.0 and 4.0 by default. It is labelled with
        /// the drive legends, and the DSP receives it as a percentage through FormatSolution rather
        /// than as the raw value.
        /// </summary>
        private class BlitzerAttackModificationGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerAttackModificationGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(new RealValueEventArgs(4.0), 1.0, 11.0, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsReal,
                                                                    FxEyecandyLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1,
                                                                    DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly string[] FxEyecandyLegends = { "Drv", "Drive" };

            /// <summary>
            /// Maps the 1 to 11 range onto 0 to 100 percent. The default 4.0 gives 100 × 3 / 10 =
            /// 30, and 11 gives 100. The divisor is written as a fixed 10, so it has to change if
            /// the base range passed to the constructor changes.
            /// </summary>
            public double FormatSolution
            {
                get
                {
                    return 100 * (CurrentRealValue.RealValue - 1.0) / 10.0;
                }
            }
            protected override void UpdateHardware()
            {
                MasterBlock.UpdateAttackModification();
            }
        }

        #endregion
        
        #region Saturation Amount

        /// <summary>
        /// Saturation control, from MIN_VALUE to MAX_VALUE and 4.0 by default. Like attack
        /// modification, it reaches the DSP as a percentage.
        /// </summary>
        private class BlitzerSaturationGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerSaturationGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(new RealValueEventArgs(4.0), MIN_VALUE, MAX_VALUE, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsReal,
                                                             SaturationLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            public const double MIN_VALUE = 1;
            public const double MAX_VALUE = 11;

            private static readonly string[] SaturationLegends = { "Drv", "Drive" };

            /// <summary>
            /// Scales the value to its own range. The default 4 gives 100 × (4 − 1) / (11 − 1) = 30
            /// percent, MIN_VALUE gives 0 and MAX_VALUE gives 100.
            /// </summary>
            public double FormatSolution
            {
                get
                {
                    return 100 * (CurrentRealValue.RealValue - MIN_VALUE) / (MAX_VALUE - MIN_VALUE);
                }
            }

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateSaturation();
            }
        }

        #endregion

        #region HP Filter Freq

        /// <summary>
        /// High-pass filter frequency control in Hz, from 10 to 500 with a default of 80, sent to
        /// the DSP as HpfFreqHz.
        /// </summary>
        private class BlitzerHpfFrequencyGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerHpfFrequencyGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(ReleaseDefault, 10, 500, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsHpfFreq,
                                                             StandardLegends.HpfFreqLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsHz, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs ReleaseDefault = new RealValueEventArgs(80.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateHpfFreq();
            }
        }

        #endregion

        #region Bell Frequency Gain #75971 Update saturation stage to have a bell filter

        /// <summary>
        /// Bell filter centre frequency in Hz, from 30 to 500 with a default of 100, sent to the
        /// DSP as BellFreqHz.
        /// </summary>
        private class BlitzerBellFrequencyGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerBellFrequencyGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(ReleaseDefault, 30, 500, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsFreq,
                                                             StandardLegends.EQFreqLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsHz, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs ReleaseDefault = new RealValueEventArgs(100.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateBellFreq();
            }
        }

        #endregion

        #region Bell Gain Q Factor #75971 Update saturation stage to have a bell filter

        /// <summary>
        /// Bell filter Q, from 0.1 to 10 with a default of 1.0, sent to the DSP as BellQ.
        /// </summary>
        private class BlitzerBellQGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerBellQGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(ReleaseDefault, 0.1, 10, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsQ,
                                                             StandardLegends.EQQLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs ReleaseDefault = new RealValueEventArgs(1.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateBellQ();
            }
        }

        #endregion

        #region Bell Gain

        /// <summary>
        /// Bell filter gain in dB, from -10 to +10 with a default of 0, sent to the DSP as
        /// BellGainDb.
        /// </summary>
        private class BlitzerBellGainGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerBellGainGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(ReleaseDefault, -10, 10, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsGainWithoutOff,
                                                             StandardLegends.EQGainLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 0.1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs ReleaseDefault = new RealValueEventArgs(0.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateBellGain();
            }
        }

        #endregion

        #region Dry Trim

        /// <summary>
        /// Dry signal trim in dB, from -20 to +20 with a default of 0, sent to the DSP as
        /// DryTrimDb.
        /// </summary>
        private class BlitzerDryTrimGenericFunction : RealGenericFunction
        {
            public readonly BlitzerBlock MasterBlock;

            public BlitzerDryTrimGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(Default, -20, 20, Double.NaN, Double.NaN)
            {
                MasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsGain,
                                                             StandardLegends.FxDryTrimLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, MasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs Default = new RealValueEventArgs(0.0);

            protected override void UpdateHardware()
            {
                MasterBlock.UpdateDryTrimGain();
            }
        }

        #endregion

        #region Wet Mix

        /// <summary>
        /// Wet mix percentage, from 0 to 100 with a default of 100. The DSP receives it unscaled as
        /// WetMixPercent.
        /// </summary>
        private class BlitzerWetMixGenericFunction : RealGenericFunction
        {
            private readonly BlitzerBlock mMasterBlock;

            public BlitzerWetMixGenericFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner, BlitzerBlock masterBlock)
                : base(DefaultValue, 0, 100, Double.NaN, Double.NaN)
            {
                mMasterBlock = masterBlock;

                SetFunctions(new KnobGenericAssignerFunction(name, assignerRegularity, assignerRegular, innerAssigner, DisplayAs.DisplayAsPercent,
                                                             StandardLegends.FxMixLegends, this, false, ScaleType.Linear,
                                                             Double.NaN, Double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent),
                             new OffsetRealSnapshotStorageGenericStorage(this, mMasterBlock.AutoSection),
                             new OffsetRelativeMasterSlaveGenericGrouping(this));
            }

            private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(100.0);

            protected override void UpdateHardware()
            {
                mMasterBlock.UpdateWetMix();
            }
        }

#endregion



        #region Meters

        /// <summary>
        /// A meter assigner that passes the meter's index on as the DSP offset, so each meter reads
        /// its own slot of the block's meter data.
        /// </summary>
        private class BlitzerMeterAssignerFunction : AudioBlockGroupAwareMeterAssignerFunction
        {
            public BlitzerMeterAssignerFunction(string name, AssignerRegularity assignerRegularity, int assignerRegular, int innerAssigner,
                                                BitmapSettings masterBlock, MeterFormatBehaviour? meterFormatBehaviour, int meterIndex, DisplayAs overrideMeterType)
                : base(name, assignerRegularity, assignerRegular, innerAssigner, masterBlock, meterFormatBehaviour: meterFormatBehaviour,
                       dspOffset: meterIndex, displayAs: overrideMeterType) { }
        }

#endregion

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Used by the ProcessingBlockAssigner to create a block instance.
        /// </summary>
        public BlitzerBlock(AssignerRegularity assignerRegularity, int assignerRegular, AutoSection autoSection)
            : base(assignerRegularity, assignerRegular, autoSection, LedColourType.Cyan, true)
        {
            // Each field is assigned inside its StoreFunction call. The ratio and auto output gain
            // fields must be set before the EnumToSwitch objects and DisableBlitzerProcessing
            // below use them.
            StoreFunction(blitzerInGainRealGenericFunction = new BlitzerInGainRealGenericFunction("BlitzerInputGain", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerOutputGainRealGenericFunction = new BlitzerOutputGainRealGenericFunction("BlitzerOutputGain", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerAutoOutputGainEnableBoolGenericFunction = new BlitzerAutoOutputGainEnableBoolGenericFunction("BlitzerAutoOutputGainEnable", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerRatioEnumGenericFunction = new BlitzerRatioGenericFunction("BlitzerRatio", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerAttackRealGenericFunction = new BlitzerAttackGenericFunction("BlitzerAttack", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerReleaseRealGenericFunction = new BlitzerReleaseTimeGenericFunction("BlitzerRelease", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerAttackModificationRealGenericFunction = new BlitzerAttackModificationGenericFunction("BlitzerAttackMod", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerSaturationRealGenericFunction = new BlitzerSaturationGenericFunction("BlitzerSaturation", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerHpfFreqRealGenericFunction = new BlitzerHpfFrequencyGenericFunction("BlitzerHpfFreq", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerBellFreqRealGenericFunction = new BlitzerBellFrequencyGenericFunction("BlitzerBellFreq", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerBellGainRealGenericFunction = new BlitzerBellGainGenericFunction("BlitzerBellGain", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerBellQRealGenericFunction = new BlitzerBellQGenericFunction("BlitzerBellQ", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerDryTrimRealGenericFunction = new BlitzerDryTrimGenericFunction("BlitzerDryTrim", assignerRegularity, assignerRegular, 0, this));
            StoreFunction(blitzerWetMixRealGenericFunction = new BlitzerWetMixGenericFunction("BlitzerWetMix", assignerRegularity, assignerRegular, 0, this));

            SelectDrive("BlitzerIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);

            AddResetFunction("BlitzerReset");

            // The meters below are group-aware functions, which need the block's own first.
            AddGroupAwareFunction();

            // Creates a ".Cycle" switch bound to the ratio assigner's Id. The object is not kept,
            // so it is created only for what its constructor does.
            new EnumToSwitch<BlitzerNominalRatio>(blitzerRatioEnumGenericFunction.GenericAssignerFunction.Id, blitzerRatioEnumGenericFunction.GenericAssignerFunction.Id.Name + ".Cycle", null, null, null, AssignerFunctionLocation.Here, null, null, null, true);

            // Sets up the GA's that send "BlitzerRatio.<ratio>" action with a boolValue to this grouping
            foreach (BlitzerNominalRatio nominalRatio in Enum.GetValues(typeof(BlitzerNominalRatio)).Cast<BlitzerNominalRatio>())
                new EnumToSwitch<BlitzerNominalRatio>(blitzerRatioEnumGenericFunction.GenericAssignerFunction.Id,
                                                         blitzerRatioEnumGenericFunction.GenericAssignerFunction.Name + "." + nominalRatio,
                                                         NOMINAL_RATIO_CACHE[nominalRatio], nominalRatio, AssignerFunctionLocation.Here, GetColourForNominalRatio(nominalRatio), null, true);

            // Creates one meter per BlitzerProcess.MeterType, named "BlitzerMeter." plus the type
            // name. Each meter goes into meterAssignerFunctions so RemoveIcon can refresh it, and
            // is also stored with the block's assigner functions.
            foreach (BlitzerProcess.MeterType meterType in Enum.GetValues(typeof(BlitzerProcess.MeterType)).Cast<BlitzerProcess.MeterType>())
            {
                GroupAwareMeterAssignerFunction meterAssignerFunction = new BlitzerMeterAssignerFunction("BlitzerMeter." + meterType.ToString(), assignerRegularity,
                                                                                                         assignerRegular, 0, this, null,
                                                                                                         BlitzerProcess.GetMeterIndex(meterType), DisplayAs.DisplayAsMeter);
                meterAssignerFunctions.Add(meterAssignerFunction);
                StoreAssignerFunction(meterAssignerFunction);
            }

            // Records the auto output gain for the default input gain (0 dB) and ratio (Six),
            // which is 5.6 dB. The DSP write inside is skipped while no BlitzerProcess is
            // allocated.
            DisableBlitzerProcessing();
        }

        #endregion

        #region Private Members

        // blitzer controls
        private readonly BlitzerInGainRealGenericFunction blitzerInGainRealGenericFunction;
        private readonly BlitzerOutputGainRealGenericFunction blitzerOutputGainRealGenericFunction;
        private readonly BlitzerAutoOutputGainEnableBoolGenericFunction blitzerAutoOutputGainEnableBoolGenericFunction;
        private readonly BlitzerRatioGenericFunction blitzerRatioEnumGenericFunction;
        private readonly BlitzerAttackGenericFunction blitzerAttackRealGenericFunction;
        private readonly BlitzerReleaseTimeGenericFunction blitzerReleaseRealGenericFunction;
        private readonly BlitzerAttackModificationGenericFunction blitzerAttackModificationRealGenericFunction;
        private readonly BlitzerSaturationGenericFunction blitzerSaturationRealGenericFunction;
        private readonly BlitzerHpfFrequencyGenericFunction blitzerHpfFreqRealGenericFunction;
        private readonly BlitzerBellFrequencyGenericFunction blitzerBellFreqRealGenericFunction;
        private readonly BlitzerBellGainGenericFunction blitzerBellGainRealGenericFunction;
        private readonly BlitzerBellQGenericFunction blitzerBellQRealGenericFunction;
        private readonly BlitzerDryTrimGenericFunction blitzerDryTrimRealGenericFunction;
        private readonly BlitzerWetMixGenericFunction blitzerWetMixRealGenericFunction;
        // blitzer meters
        private readonly List<GroupAwareMeterAssignerFunction> meterAssignerFunctions = new List<GroupAwareMeterAssignerFunction>();

        /// <summary>
        /// The DSP process is kept in the inherited messageList field. Because the getter uses an
        /// "as" cast, it returns null both when nothing is allocated and when messageList holds
        /// some other type. Every Update method checks for that null.
        /// </summary>
        private BlitzerProcess BlitzerProcess
        {
            get { return messageList as BlitzerProcess; }
            set { messageList = value; }
        }

        /// <summary>
        /// True when the auto output gain switch is on.
        /// </summary>
        public bool DryWetMode { get { return blitzerAutoOutputGainEnableBoolGenericFunction.CurrentBoolValue.BoolValue; } }

        /// <summary>
        /// Allocates this block's BlitzerProcess from the engine's Blitzers pool. It takes the same
        /// cancelList lock as the Update methods, so no write runs while the process is being
        /// swapped.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
                BlitzerProcess = DspEngine.AddCommand.Blitzers.Allocate();
        }
        /// <summary>
        /// Returns the process to the pool and clears the reference under the lock. Update calls
        /// after this point do nothing, and a second call finds null and skips the Free.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (BlitzerProcess != null)
                {
                    DspEngine.AddCommand.Blitzers.Free(BlitzerProcess);
                    BlitzerProcess = null;
                }
            }
        }
        /// <summary>
        /// Asks every meter to refresh its source information, for example after the DSP process
        /// has changed.
        /// </summary>
        public void RemoveIcon()
        {
            foreach (GroupAwareMeterAssignerFunction gameAssignerFunction in meterAssignerFunctions)
                gameAssignerFunction.UpdateMeterSourceInfo();
        }

        #endregion

        #region Updaters

        #region Update* functions
        /// <summary>
        /// Recomputes the auto output gain before it writes the input gain, because the gain lookup
        /// reads the input gain. That call has its own lock and null check, so it still records the
        /// value when no process exists.
        /// </summary>
        public void UpdateInputGain()
        {
            DisableBlitzerProcessing();
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.InputGainDb = (float)blitzerInGainRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateInputGain called for \"{0} {1}\". Set DSP value InputGainDb={2}",
                                                                                     Regularity, Regular, BlitzerProcess.InputGainDb));
                }
        }
        /// <summary>
        /// Recomputes the auto output gain first, because each ratio uses its own row of
        /// OUTPUT_PER_RATIO.
        /// </summary>
        public void UpdateRatio()
        {
            DisableBlitzerProcessing();
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.Ratio = blitzerRatioEnumGenericFunction.CurrentEnumValue.EnumValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateRatio called for \"{0} {1}\". Set DSP value Ratio={2}",
                                                                                     Regularity, Regular, BlitzerProcess.Ratio.ToDescription()));
                }
        }
        /// <summary>
        /// Copies the control's value to the DSP as a float under cancelList. The remaining Update
        /// methods follow the same lock, null check, write and trace steps.
        /// </summary>
        public void UpdateAttack()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.AttackMs = (float)blitzerAttackRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateAttack called for \"{0} {1}\". Set DSP value AttackMs={2}",
                                                                                     Regularity, Regular, BlitzerProcess.AttackMs));
                }
        }
        public void UpdateRelease()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.ReleaseMs = (float)blitzerReleaseRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateRelease called for \"{0} {1}\". Set DSP value ReleaseMs={2}",
                                                                                     Regularity, Regular, BlitzerProcess.ReleaseMs));
                }
        }
        public void UpdateAttackModification()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    // Sends the percentage from FormatSolution, not the raw 1 to 11 knob value.
                    BlitzerProcess.AttackModificationPercent = (float)blitzerAttackModificationRealGenericFunction.FormatSolution;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateAttackModification called for \"{0} {1}\". Set DSP value AttackModificationPercent={2}",
                                                                                     Regularity, Regular, BlitzerProcess.AttackModificationPercent));
                }
        }
        public void UpdateSaturation()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    // Sends the percentage from FormatSolution, not the raw 1 to 11 knob value.
                    BlitzerProcess.SaturationPercent = (float)blitzerSaturationRealGenericFunction.FormatSolution;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateSaturation called for \"{0} {1}\". Set DSP value SaturationPercent={2}",
                                                                                     Regularity, Regular, BlitzerProcess.SaturationPercent));
                }
        }
        public void UpdateHpfFreq()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.HpfFreqHz = (float)blitzerHpfFreqRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateHpfFreq called for \"{0} {1}\". Set DSP value HpfFreqHz={2}",
                                                                                     Regularity, Regular, BlitzerProcess.HpfFreqHz));
                }
        }
        public void UpdateBellFreq()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.BellFreqHz = (float)blitzerBellFreqRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateBellFreq called for \"{0} {1}\". Set DSP value BellFreqHz={2}",
                                                                                     Regularity, Regular, BlitzerProcess.BellFreqHz));
                }
        }
        public void UpdateBellQ()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.BellQ = (float)blitzerBellQRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateBellQ called for \"{0} {1}\". Set DSP value BellQ={2}",
                                                                                     Regularity, Regular, BlitzerProcess.BellQ));
                }
        }
        public void UpdateBellGain()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.BellGainDb = (float)blitzerBellGainRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateBellGain called for \"{0} {1}\". Set DSP value BellGainDb={2}",
                                                                                     Regularity, Regular, BlitzerProcess.BellGainDb));
                }
        }
        public void UpdateDryTrimGain()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.DryTrimDb = (float)blitzerDryTrimRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateDryTrim called for \"{0} {1}\". Set DSP value DryTrimDb={2}",
                                                                                     Regularity, Regular, BlitzerProcess.DryTrimDb));
                }
        }
        public void UpdateWetMix()
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.WetMixPercent = (float)blitzerWetMixRealGenericFunction.CurrentRealValue.RealValue;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("UpdateWetMix called for \"{0} {1}\". Set DSP value WetMixPercent={2}",
                                                                                     Regularity, Regular, BlitzerProcess.WetMixPercent));
                }
        }

        #endregion

        #region Output Gain

        /// <summary>
        /// Called when the output gain knob changes. The knob's value reaches the DSP only while
        /// auto output gain is off; while it is on, DisableBlitzerProcessing supplies the gain
        /// instead.
        /// </summary>
        public void UpdateOutputGain()
        {
            if (!blitzerAutoOutputGainEnableBoolGenericFunction.CurrentBoolValue.BoolValue)
                UpdateSavedOutputGain(blitzerOutputGainRealGenericFunction.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Called when the auto output gain switch changes. Switching it on computes and sends the
        /// interpolated gain. Switching it off calls ForceDisplay with null on the output knob and
        /// then sends the knob's own value, so the DSP goes back to the manual setting.
        /// </summary>
        public void EnableBlitzerDryWetMode()
        {
            if (blitzerAutoOutputGainEnableBoolGenericFunction.CurrentBoolValue.BoolValue)
                DisableBlitzerProcessing();
            else
            {
                blitzerOutputGainRealGenericFunction.GenericAssignerFunction.ForceDisplay(null);
                UpdateOutputGain();
            }
        }

        /// <summary>
        /// Computes the table output gain and always records it on the switch function. Only while
        /// auto output gain is on does it also force the output knob to show that value and write
        /// it to the DSP.
        /// </summary>
        private void DisableBlitzerProcessing()
        {
            var outputGain = GetOutputGainDb();
            blitzerAutoOutputGainEnableBoolGenericFunction.SetAutoOutputGainValue(outputGain);
            if (blitzerAutoOutputGainEnableBoolGenericFunction.CurrentBoolValue.BoolValue)
            {
                blitzerOutputGainRealGenericFunction.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(outputGain));
                UpdateSavedOutputGain(outputGain);
            }
        }

        /// <summary>
        /// Sets the auto output gain switch to off through SetValue, which leads into
        /// EnableBlitzerDryWetMode through the switch's UpdateHardware.
        /// </summary>
        public void UpdateDryWetMode()
        {
            blitzerAutoOutputGainEnableBoolGenericFunction.SetValue(BoolValueEventArgs.False);
        }

        /// <summary>
        /// Sets the output gain knob itself to the interpolated value. From there the knob's normal
        /// update path decides whether the DSP receives it.
        /// </summary>
        public void ApplyAutoOutputGain()
        {
            blitzerOutputGainRealGenericFunction.SetValue(new RealValueEventArgs(GetOutputGainDb()));
        }

        #endregion

        #region private Members

        /// <summary>
        /// Reads the output gain for the current ratio and input gain from OUTPUT_PER_RATIO,
        /// interpolating linearly between the two INPUT_AXIS breakpoints that surround the input
        /// gain.
        /// </summary>
        private double GetOutputGainDb()
        {
            double[] valueArray;
            // A ratio with no row in the table gives 0 dB.
            if (!OUTPUT_PER_RATIO.TryGetValue(blitzerRatioEnumGenericFunction.CurrentEnumValue.EnumValue, out valueArray))
                return 0.0;

            double x = blitzerInGainRealGenericFunction.CurrentRealValue.RealValue;
            int loIndex = 0;

            // Leaves loIndex at the last breakpoint that is not above x; the loop does not break,
            // so this depends on INPUT_AXIS being ascending. An x below -40 leaves loIndex at 0,
            // and the interpolation below then extrapolates from the first segment.
            for (int i = 0; i < INPUT_AXIS.Length; i++)
                if (INPUT_AXIS[i] <= x)
                    loIndex = i;

            // At +40 dB there is no upper neighbour, so the last entry is returned as it is.
            if (loIndex == INPUT_AXIS.Length - 1)
                return valueArray[loIndex];

            // Example at ratio Six with x = -6: loIndex is 4 (-7.5), so ratio = (-6 + 7.5) / 2.5 =
            // 0.6. The result is 8.4 + 0.6 × (7.2 − 8.4) = 7.68 dB.
            double ratio = (x - INPUT_AXIS[loIndex]) / (INPUT_AXIS[loIndex + 1] - INPUT_AXIS[loIndex]);

            return valueArray[loIndex] + ratio * (valueArray[loIndex + 1] - valueArray[loIndex]);
        }

        /// <summary>
        /// The only place that writes OutputGainDb to the DSP, whether the gain comes from the
        /// manual knob or from the table. It uses the same lock and null check as the other Update
        /// methods.
        /// </summary>
        private void UpdateSavedOutputGain(double outputGainDb)
        {
            lock (cancelList)
                if (BlitzerProcess != null)
                {
                    BlitzerProcess.OutputGainDb = (float)outputGainDb;
                    mTraceSource.TraceEvent(TraceEventType.Verbose, 0, String.Format("SendOutputGainToDsp called for \"{0} {1}\". Set DSP value OutputGainDb={2}",
                                                                                     Regularity, Regular, BlitzerProcess.OutputGainDb));
                }
        }

        #endregion

        #endregion
    }
}
