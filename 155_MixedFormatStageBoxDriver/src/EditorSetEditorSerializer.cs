/*
 * Maps digital output parameter ids to factory types for the ParameterFactoryLookup base, returned
 * through the ParameterFactories override. The table is static, so it is built once and every
 * instance hands out the same dictionary.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class EditorSetEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.DigitalOutputParameterId>
    {
        public EditorSetEditorSerializer()
        {
        }

        /// <summary>
        /// Same shape as the analogue output table, except that the switch entry is Invert. Name
        /// and Label share the string factory, and a repeated key would make the initializer's Add
        /// throw.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>
        {
            { DigitalOutputParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { DigitalOutputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { DigitalOutputParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { DigitalOutputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { DigitalOutputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { DigitalOutputParameterId.Invert, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) }
        };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
