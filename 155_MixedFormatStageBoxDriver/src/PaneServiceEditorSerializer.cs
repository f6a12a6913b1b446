/*
 * Maps parameter ids of analogue inputs with mic parameters to factory types, and gives the
 * ParameterFactoryLookup base one static table through the ParameterFactories override. At
 * fourteen entries it is the largest of these tables, and every instance shares it.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PaneServiceEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.AnalogueInputWithMicParameterId>
    {
        public PaneServiceEditorSerializer()
        {
        }

        /// <summary>
        /// Compared with the line-gain table, this adds SourceType through the analogue input mode
        /// factory, HighPassFilter and Pad as switches alongside Phantom, and HpfCutOff as an
        /// integer. Gain keeps the gain factory. Because the initializer uses Add, a repeated key
        /// throws and the type cannot be initialized.
        /// </summary>
        private static readonly Dictionary<AnalogueInputWithMicParameterId, Type> factories = new Dictionary<AnalogueInputWithMicParameterId, Type>
        {
            { AnalogueInputWithMicParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputWithMicParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputWithMicParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { AnalogueInputWithMicParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { AnalogueInputWithMicParameterId.Phantom, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.SourceType, typeof(PRIRORA.TempestDante.IODevice.Control.AnalogueInputModeDeviceParameter.ParameterFactory) },
            { AnalogueInputWithMicParameterId.Gain, typeof(PRIRORA.TempestDante.IODevice.Construction.GainParameterFactory) },
            { AnalogueInputWithMicParameterId.HighPassFilter, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.Pad, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { AnalogueInputWithMicParameterId.HpfCutOff, typeof(PRIRORA.TempestDante.IODevice.Construction.IntParameterFactory) },
            { AnalogueInputWithMicParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.ExternalControl, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputWithMicParameterId.Latched, typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
        };

        /// <summary>
        /// Returns the shared instance, not a copy, so any change made through it reaches every
        /// instance.
        /// </summary>
        protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
