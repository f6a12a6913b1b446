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
    /// <summary>
    /// Maps each analogue input parameter id to the factory type that creates it. An id missing
    /// from this table gets no factory entry.
    /// </summary>
    internal sealed class AnalogueInputParameterFactoryLookup : ParameterFactoryLookup<AnalogueInputParameterId>
    {
        #region Constructors and destructors
        /// <summary>
        /// The table is static and shared by every instance. A duplicate key would throw when the
        /// type initialises.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> parameterFactories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Id, typeof(StringParameterFactory)},
            { AnalogueInputParameterId.Label, typeof(StringParameterFactory)},
            { AnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            { AnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            { AnalogueInputParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory)},
            { AnalogueInputParameterId.OverloadFlagReset, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.AnalogueMode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            { AnalogueInputParameterId.DrySignalInputStep, typeof(GainParameterFactory)},
            { AnalogueInputParameterId.WetSignalInputStep, typeof(GainParameterFactory)},
            { AnalogueInputParameterId.PhaseInvert, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.Delay, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.BoostCut, typeof(IntParameterFactory)},
            { AnalogueInputParameterId.Gain48V, typeof(SwitchParameterFactory)},
            { AnalogueInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            { AnalogueInputParameterId.OwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { AnalogueInputParameterId.FinGain, typeof(CompensatedGainParameterFactory)},
            { AnalogueInputParameterId.TrimGain, typeof(CompensatingTrimGainParameterFactory)},
            { AnalogueInputParameterId.ResetGain, typeof(ResetGainCompensationDeviceParameterFactory)},
            { AnalogueInputParameterId.DrySignalGain, typeof(CompensatedGainParameterFactory)},
            { AnalogueInputParameterId.WetSignalGain, typeof(CompensatingTrimGainParameterFactory)},
            { AnalogueInputParameterId.ResetTrimGain, typeof(ResetGainCompensationDeviceParameterFactory)},
            { AnalogueInputParameterId.MuteFlag, typeof(LatchingFlagDeviceParameter.Factory)},
            { AnalogueInputParameterId.MuteFlagReset, typeof(LatchingFlagDeviceParameter.Factory)},
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
