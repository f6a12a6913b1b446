/*
 * Declares the factory type for each of the five analogue output parameter ids. The table is
 * exported to MEF as a shared ParameterFactoryLookup, the same way as the analogue input lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AnalogueOutputParameterFactoryLookup : ParameterFactoryLookup<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Label and Pad both map to StringParameterFactory, and OutputSwitch uses the same
        /// SwitchParameterFactory as the input switches. A duplicate key would throw during type
        /// initialization.
        /// </summary>
        private static readonly Dictionary<AnalogueOutputParameterId, Type> parameterFactories = new Dictionary<AnalogueOutputParameterId, Type>
        {
            { AnalogueOutputParameterId.Label, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.Pad, typeof(StringParameterFactory) },
            { AnalogueOutputParameterId.MeterBridge, typeof(MeterSlotParameterFactory) },
            { AnalogueOutputParameterId.OutputOvercurrent, typeof(SignalOverloadFlagParameterFactory) },
            { AnalogueOutputParameterId.OutputSwitch, typeof(SwitchParameterFactory) },
        };

        protected override Dictionary<AnalogueOutputParameterId, Type> ParameterFactories => parameterFactories;
    }
}
