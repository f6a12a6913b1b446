/*
 * Holds the table from parameter id to factory type for analogue inputs with line gain, returned
 * by the ParameterFactories override to the ParameterFactoryLookup base. The field is static and
 * readonly, so one table serves every instance, though its contents could still be changed through
 * the returned reference.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ClientInfoEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.AnalogueInputWithLineGainParameterId>
    {
        public ClientInfoEditorSerializer()
        {
        }

        /// <summary>
        /// Ten entries, and several ids share a factory type: Name and Label both use the string
        /// factory. Gain is the entry that sets this table apart from the plain analogue input one.
        /// Each key may appear only once, because the initializer's Add throws on a repeat during
        /// type initialization.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> factories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>
        {
            { AnalogueInputWithLineGainParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { AnalogueInputWithLineGainParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Phantom, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Gain, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.ExternalControl, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.Latched, typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
