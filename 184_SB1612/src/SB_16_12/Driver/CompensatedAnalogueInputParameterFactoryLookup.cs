/*
 * Maps compensated analogue input parameter ids to factory types for the base lookup, using a
 * static table shared by all instances. The table is close to the analogue input lookup, but it
 * has no PadAmount entry and no reset entries for gain compensation.
 */
using System;
using System.Collections.Generic;

using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Driver.Construction;

namespace SB_16_12.Driver
{
    internal sealed class CompensatedAnalogueInputParameterFactoryLookup : ParameterFactoryLookup<CompensatedAnalogueInputParameterId>
    {
        #region Constructors and destructors
        /// <summary>
        /// The compensating trims here use the plain GainParameterFactory, whereas the analogue
        /// input lookup uses CompensatingTrimGainParameterFactory. Only the compensated signal clip
        /// flag is present, as a latching flag. Each key must appear only once, or the static
        /// initializer throws.
        /// </summary>
        private static readonly Dictionary<CompensatedAnalogueInputParameterId, Type> parameterFactories = new Dictionary<CompensatedAnalogueInputParameterId, Type>
        {
            { CompensatedAnalogueInputParameterId.Name, typeof(StringParameterFactory)},
            { CompensatedAnalogueInputParameterId.Label, typeof(StringParameterFactory)},
            { CompensatedAnalogueInputParameterId.ResetLabel, typeof(ResetLabelMacroDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            { CompensatedAnalogueInputParameterId.LevelClipFlag, typeof(SignalOverloadFlagParameterFactory)},
            { CompensatedAnalogueInputParameterId.Mute, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            { CompensatedAnalogueInputParameterId.MicGain, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.LineGain, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.PhantomPower, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Pad, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.Attention, typeof(SwitchParameterFactory)},
            { CompensatedAnalogueInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.LocalOwnership, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            { CompensatedAnalogueInputParameterId.MicGainCompensationPoint, typeof(CompensatedGainParameterFactory)},
            { CompensatedAnalogueInputParameterId.MicGainCompensatingTrim, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.LineGainCompensationPoint, typeof(CompensatedGainParameterFactory)},
            { CompensatedAnalogueInputParameterId.LineGainCompensatingTrim, typeof(GainParameterFactory)},
            { CompensatedAnalogueInputParameterId.CompensatedSignalClipFlag, typeof(LatchingFlagDeviceParameter.Factory)},
        };

        /// <summary>
        /// Returns the shared static table itself, so it is the single source of factories for this
        /// id type.
        /// </summary>
        protected override Dictionary<CompensatedAnalogueInputParameterId, Type> ParameterFactories => parameterFactories;

        #endregion
    }
}
