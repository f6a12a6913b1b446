/*
 * Supplies the ParameterFactoryLookup base with a fixed table from analogue input parameter id to
 * factory type, exposed through the ParameterFactories override. Every instance returns the same
 * static dictionary, so all instances see one shared table.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AssistantStreamEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.AnalogueInputParameterId>
    {
        public AssistantStreamEditorSerializer()
        {
        }

        /// <summary>
        /// Built once at type initialization, and a repeated key would make Add throw and leave the
        /// type unusable. Besides the common Name, Label, ResetLabelMacro, MeterSlot and
        /// SignalOverload entries, Phantom is a switch, and Owner, ExternalControl and Latched use
        /// the ownership and latching parameter factories.
        /// </summary>
        private static readonly Dictionary<AnalogueInputParameterId, Type> factories = new Dictionary<AnalogueInputParameterId, Type>
        {
            { AnalogueInputParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueInputParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueInputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { AnalogueInputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { AnalogueInputParameterId.Phantom, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { AnalogueInputParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { AnalogueInputParameterId.ExternalControl, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) },
            { AnalogueInputParameterId.Latched, typeof(PRIRORA.TempestDante.IODevice.Control.LatchingFlagDeviceParameter.Factory) }
        };

        protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
