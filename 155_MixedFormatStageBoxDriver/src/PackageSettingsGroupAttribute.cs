/*
 * Maps each parameter id of an analogue input with line gain to its factory type for the
 * ParameterFactoryLookup base. The table is the plain analogue input table plus a Gain entry built
 * by the gain factory. It keeps the same owner, local ownership state and muting latching entries,
 * and it has no mode, pad, phantom or attenuation entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PackageSettingsGroupAttribute : ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        /// <summary>
        /// Ten entries: the nine plain analogue input ids plus Gain; a parameter added to one input
        /// table has to be added here by hand as well.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> Factories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>
        {
            {AnalogueInputWithLineGainParameterId.InputName, typeof(StringParameterFactory)},
            {AnalogueInputWithLineGainParameterId.InputLabel, typeof(StringParameterFactory)},
            {AnalogueInputWithLineGainParameterId.InputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.Level, typeof(MeterSlotParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Muting, typeof(SwitchParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Gain, typeof(GainParameterFactory)},
            {AnalogueInputWithLineGainParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputWithLineGainParameterId.MutingLatching, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        /// <summary>
        /// Returns the same static table every time, so it is never rebuilt for a new channel.
        /// </summary>
        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
