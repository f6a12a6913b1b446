/*
 * Supplies the ParameterFactoryLookup base with a static table from digital input parameter id to
 * factory type, returned by the ParameterFactories override and shared by every instance.
 */
using PRIRORA.MixedFormatStageBox;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class FunctionTokenEditorSerializer : PRIRORA.IODevice.Control.ParameterFactoryLookup<PRIRORA.MixedFormatStageBox.DigitalInputParameterId>
    {
        public FunctionTokenEditorSerializer()
        {
        }

        /// <summary>
        /// Eight entries: the common Name, Label, ResetLabelMacro, MeterSlot and SignalOverload
        /// set, Invert as a switch, and Owner and ExternalControl from the ownership factories.
        /// Unlike the analogue input tables, this one has no Latched entry. Keys must stay unique,
        /// or type initialization fails when Add throws.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>
        {
            { DigitalInputParameterId.Name, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { DigitalInputParameterId.Label, typeof(PRIRORA.TempestDante.IODevice.Construction.StringParameterFactory) },
            { DigitalInputParameterId.ResetLabelMacro, typeof(PRIRORA.TempestDante.IODevice.Control.ResetLabelMacroDeviceParameter.Factory) },
            { DigitalInputParameterId.MeterSlot, typeof(PRIRORA.TempestDante.IODevice.Construction.MeterSlotParameterFactory) },
            { DigitalInputParameterId.SignalOverload, typeof(PRIRORA.TempestDante.IODevice.Construction.SignalOverloadFlagParameterFactory) },
            { DigitalInputParameterId.Invert, typeof(PRIRORA.TempestDante.IODevice.Construction.SwitchParameterFactory) },
            { DigitalInputParameterId.Owner, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.OwnerNameDeviceParameter.Factory) },
            { DigitalInputParameterId.ExternalControl, typeof(PRIRORA.TempestDante.IODevice.Ownership.Control.LocalOwnershipStateDeviceParameter.Factory) }
        };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories { get { return factories; } }
    }
}
