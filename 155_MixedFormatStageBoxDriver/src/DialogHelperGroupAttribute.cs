/*
 * Maps each analogue output parameter id to the factory type that creates that parameter, for the
 * ParameterFactoryLookup base. The entries match the digital output table one for one: string
 * factories for name and label, plus reset label macro, meter level, overload flag and muting
 * switch.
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
    internal sealed class DialogHelperGroupAttribute : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// One shared static table; an id left out of it gets no factory from this lookup.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> Factories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            {AnalogueOutputParameterId.OutputName, typeof(StringParameterFactory)},
            {AnalogueOutputParameterId.OutputLabel, typeof(StringParameterFactory)},
            {AnalogueOutputParameterId.OutputResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory)},
            {AnalogueOutputParameterId.Level, typeof(MeterSlotParameterFactory)},
            {AnalogueOutputParameterId.Overload, typeof(SignalOverloadFlagParameterFactory)},
            {AnalogueOutputParameterId.Muting, typeof(SwitchParameterFactory)}
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return Factories;
            }
        }
    }
}
