/*
 * Maps digital input parameter ids to factory types, returning one static dictionary through
 * ParameterFactories to the inherited ParameterFactoryLookup.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class XmlFileOptionsDatabaseEditor : ParameterFactoryLookup<DigitalInputParameterId>
    {
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// Uses the same label, name, reset, meter, overload and trim factories as the digital
        /// output table, plus Owner and LocalOwnershipState. Unlike the analogue input tables, it
        /// has no Latch entry. The table is shared by all instances.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>
        {
            { DigitalInputParameterId.Label, typeof(StringParameterFactory) },
            { DigitalInputParameterId.Name, typeof(StringParameterFactory) },
            { DigitalInputParameterId.NameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalInputParameterId.SlotMeter, typeof(MeterSlotParameterFactory) },
            { DigitalInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalInputParameterId.TrimSwitch, typeof(SwitchParameterFactory) },
            { DigitalInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
        };
    }
}
