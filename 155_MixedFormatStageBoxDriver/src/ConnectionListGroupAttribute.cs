/*
 * Maps each digital output parameter id to the factory type that creates that parameter, and hands
 * the table to the ParameterFactoryLookup base through the ParameterFactories override. Name and
 * label share the string factory. Unlike the input tables, it has no owner, ownership state or
 * muting latching entries.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class ConnectionListGroupAttribute : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// Created once per type and returned as the same instance on every access, so any change
        /// made to it through the property affects every lookup.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> Factories = new Dictionary<DigitalOutputParameterId, Type>
        {
            {DigitalOutputParameterId.OutputName, typeof(StringParameterFactory)},
            {DigitalOutputParameterId.OutputLabel, typeof(StringParameterFactory)},
            {DigitalOutputParameterId.OutputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {DigitalOutputParameterId.Level, typeof(MeterSlotParameterFactory)},
            {DigitalOutputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {DigitalOutputParameterId.Muting, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
