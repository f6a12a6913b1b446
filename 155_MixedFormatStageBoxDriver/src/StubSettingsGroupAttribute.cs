/*
 * Maps each digital input parameter id to its factory type for the ParameterFactoryLookup base. It
 * has the same name, label, reset label macro, level, overload and muting entries as the analogue
 * inputs, plus owner and local ownership state. Unlike the analogue input tables, it has no muting
 * latching entry.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StubSettingsGroupAttribute : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Eight entries; the trailing comma after the last one is legal C#.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> Factories = new Dictionary<DigitalInputParameterId, Type>
        {
            {DigitalInputParameterId.InputName, typeof(StringParameterFactory)},
            {DigitalInputParameterId.InputLabel, typeof(StringParameterFactory)},
            {DigitalInputParameterId.InputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalInputParameterId.Level, typeof(MeterSlotParameterFactory)},
            {DigitalInputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {DigitalInputParameterId.Muting, typeof(SwitchParameterFactory)},
            {DigitalInputParameterId.Owner, typeof(OwnerNameDeviceParameter.Factory)},
            {DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory)},
        };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
