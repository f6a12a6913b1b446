/*
 * Maps digital output parameter ids to factory types through one static dictionary, returned by
 * ParameterFactories for the inherited lookup.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class PaneInfoDatabaseEditor : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get { return factories; }
        }

        /// <summary>
        /// Uses the same six factories as the analogue output table, in the same order. No
        /// ownership ids are mapped here, unlike the digital input table.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>
        {
            { DigitalOutputParameterId.Label, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.Name, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.NameResetMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalOutputParameterId.SlotMeter, typeof(MeterSlotParameterFactory) },
            { DigitalOutputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalOutputParameterId.TrimSwitch, typeof(SwitchParameterFactory) }
        };
    }
}
