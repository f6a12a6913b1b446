/*
 * Maps every analogue input parameter id to the factory type that the base ParameterFactoryLookup
 * uses to create that parameter. The table is one static dictionary shared by all instances, and
 * ParameterFactories exposes it to the base class. Ids with no entry here get no factory from this
 * table.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver.Construction;
using PRIRORA.SB_16_12.Driver;

namespace SB_16_12.Driver
{
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        #region Constructors and destructors
        /// <summary>
        /// One factory type can serve several ids: MicGain and LineGain both use
        /// GainParameterFactory, and Mute, PhantomPower, Pad and Attention all use
        /// SwitchParameterFactory. Mic and line gain each have a compensation point, a compensating
        /// trim and a reset entry, and there are separate clip flags for the uncompensated and
        /// compensated signal. A repeated key in this initializer makes Dictionary.Add throw while
        /// the type is being initialized, so each id may appear only once.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Name, typeof(StringParameterFactory)},
            { AnalogueInputParameterId.Label, typeof(StringParameterFactory)},
            { AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            { AnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            { AnalogueInputParameterId.LevelClipFlag, typeof(SignalOverloadFlagParameterFactory)},
            { AnalogueInputParameterId.Mute, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            { AnalogueInputParameterId.MicGain, typeof(GainParameterFactory)},
            { AnalogueInputParameterId.LineGain, typeof(GainParameterFactory)},
            { AnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.Pad, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.PadAmount, typeof(IntParameterFactory)},
            { AnalogueInputParameterId.Attention, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
            { AnalogueInputParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { AnalogueInputParameterId.MicGainCompensationPoint, typeof(CompensatedGainParameterFactory)},
            { AnalogueInputParameterId.MicGainCompensatingTrim, typeof(CompensatingTrimGainParameterFactory)},
            { AnalogueInputParameterId.ResetMicGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory)},
            { AnalogueInputParameterId.LineGainCompensationPoint, typeof(CompensatedGainParameterFactory)},
            { AnalogueInputParameterId.LineGainCompensatingTrim, typeof(CompensatingTrimGainParameterFactory)},
            { AnalogueInputParameterId.ResetLineGainCompensation, typeof(ResetGainCompensationDeviceParameterFactory)},
            { AnalogueInputParameterId.UncompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory)},
            { AnalogueInputParameterId.CompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory)},
        };

        /// <summary>
        /// Returns the shared static dictionary rather than a copy, so any change made through it
        /// is seen by every instance of this lookup.
        /// </summary>
        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
