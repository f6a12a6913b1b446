/*
 * Maps each parameter id of an analogue input with a microphone stage to its factory type for the
 * ParameterFactoryLookup base. It starts from the plain analogue input entries and adds a mode
 * parameter with its own factory and gain from the gain factory. It also adds pad and phantom as
 * switches and attenuation as an integer. This is the widest input table, with fourteen entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class TreeNodeSiteGroupAttribute : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        /// <summary>
        /// Pad, Phantom and Muting all use the switch factory, while Attenuation uses the integer
        /// factory, the same one the device table uses for vendor revision.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> Factories = new Dictionary<AnalogueInputWithMicParameterId, Type>
        {
            {AnalogueInputWithMicParameterId.InputName, typeof(StringParameterFactory)},
            {AnalogueInputWithMicParameterId.InputLabel, typeof(StringParameterFactory)},
            {AnalogueInputWithMicParameterId.InputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.Level, typeof(MeterSlotParameterFactory)},
            {AnalogueInputWithMicParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueInputWithMicParameterId.Muting, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory)},
            {AnalogueInputWithMicParameterId.Gain, typeof(GainParameterFactory)},
            {AnalogueInputWithMicParameterId.Pad, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.Phantom, typeof(SwitchParameterFactory)},
            {AnalogueInputWithMicParameterId.Attenuation, typeof(IntParameterFactory)},
            {AnalogueInputWithMicParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
            {AnalogueInputWithMicParameterId.MutingLatching, typeof(LatchingFlagDeviceParameter.Factory)}
        };

        /// <summary>
        /// Returns the shared static table, so all mic input channels read from one dictionary.
        /// </summary>
        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
