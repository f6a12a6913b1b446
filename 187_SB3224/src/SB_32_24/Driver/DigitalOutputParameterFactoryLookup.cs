/*
 * Gives the factory type for each digital output parameter id through ParameterFactories, backed
 * by one static table shared by all instances.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    sealed class DigitalOutputParameterFactoryLookup : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        /// <summary>
        /// Matches the first six entries of the digital input table and has no OwnerName or
        /// LocalOwnershipState entries, so those ids resolve to no factory here. Name and
        /// Description both use StringParameterFactory.
        /// </summary>
        private static readonly Dictionary<DigitalOutputParameterId, Type> factories = new Dictionary<DigitalOutputParameterId, Type>
        {
            { DigitalOutputParameterId.Name, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.Description, typeof(StringParameterFactory) },
            { DigitalOutputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalOutputParameterId.MeterOutput, typeof(MeterSlotParameterFactory) },
            { DigitalOutputParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalOutputParameterId.Status, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
