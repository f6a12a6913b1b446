/*
 * Maps each parameter id of a mic-capable analogue input to its factory type. At fourteen entries,
 * it is the largest table here. The static dictionary is returned by ParameterFactories to the
 * inherited ParameterFactoryLookup.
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
    internal sealed class ImageListDatabaseEditor : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
    {
        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// LSpad, EnablePhantom and Polarity all reuse SwitchParameterFactory. Mode uses the nested
        /// ParameterFactory of AnalogueInputModeDeviceParameter, HpfFrequency uses the int factory
        /// and Gain uses the gain factory. This enum says MeterSlot where the output tables say
        /// SlotMeter, so keys must follow this enum's own names.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> factories = new Dictionary<AnalogueInputWithMicParameterId, Type>
        {
            { AnalogueInputWithMicParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueInputWithMicParameterId.Name, typeof(StringParameterFactory) },
            { AnalogueInputWithMicParameterId.NameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.MeterSlot, typeof(MeterSlotParameterFactory) },
            { AnalogueInputWithMicParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithMicParameterId.LSpad, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.Mode, typeof(AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputWithMicParameterId.Gain, typeof(GainParameterFactory) },
            { AnalogueInputWithMicParameterId.EnablePhantom, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.Polarity, typeof(SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.HpfFrequency, typeof(IntParameterFactory) },
            { AnalogueInputWithMicParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.Latch, typeof(LatchingFlagDeviceParameter.Factory) }
        };
    }
}
