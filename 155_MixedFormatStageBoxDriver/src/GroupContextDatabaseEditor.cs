/*
 * Maps parameter ids of analogue inputs with line gain to their factory types, served through
 * ParameterFactories to the inherited lookup. Besides the label, name, meter, overload and trim
 * entries, it adds LineGain and three ownership-related entries.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GroupContextDatabaseEditor : ParameterFactoryLookup<AnalogueInputWithLineGainParameterId>
    {
        protected override Dictionary<AnalogueInputWithLineGainParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// LineGain uses the same GainParameterFactory as the mic input Gain. Owner,
        /// LocalOwnershipState and Latch use the ownership factories shared with the other input
        /// tables. The static table is shared by all instances.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithLineGainParameterId, Type> factories = new Dictionary<AnalogueInputWithLineGainParameterId, Type>
        {
            { AnalogueInputWithLineGainParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueInputWithLineGainParameterId.NameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.SlotMeter, typeof(MeterSlotParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithLineGainParameterId.TrimSwitch, typeof(SwitchParameterFactory) },
            { AnalogueInputWithLineGainParameterId.LineGain, typeof(GainParameterFactory) },
            { AnalogueInputWithLineGainParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithLineGainParameterId.Latch, typeof(LatchingFlagDeviceParameter.Factory) }
        };
    }
}
