/*
 * Maps each analogue output parameter id to the factory type used to build it, and hands that
 * table to the ParameterFactoryLookup base through the ParameterFactories override. The table is
 * static, so it is built once and every instance returns the same dictionary.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AssistantServiceEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.AnalogueOutputParameterId>
    {
        public AssistantServiceEditorSerializer()
        {
        }

        /// <summary>
        /// Keys must be unique: the collection initializer calls Add, which throws on a duplicate,
        /// and type initialization then fails. Name and Label share one factory type.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueOutputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { AnalogueOutputParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { AnalogueOutputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.Mono, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
