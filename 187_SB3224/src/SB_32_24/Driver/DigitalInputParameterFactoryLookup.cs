/*
 * Gives the factory type for each digital input parameter id through ParameterFactories, backed by
 * one static table shared by every instance.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    sealed class DigitalInputParameterFactoryLookup : ParameterFactoryLookup<DigitalInputParameterId>
    {
        /// <summary>
        /// Name and Description share StringParameterFactory. Unlike the digital output table, this
        /// one also maps OwnerName and LocalOwnershipState, so ownership parameters get factories
        /// for inputs but not for outputs.
        /// </summary>
        private static readonly Dictionary<DigitalInputParameterId, Type> factories = new Dictionary<DigitalInputParameterId, Type>
        {
            { DigitalInputParameterId.Name, typeof(StringParameterFactory) },
            { DigitalInputParameterId.Description, typeof(StringParameterFactory) },
            { DigitalInputParameterId.ResetLabelMacro, typeof(ResetLabelMacroDeviceParameter.Factory) },
            { DigitalInputParameterId.MeterOutput, typeof(MeterSlotParameterFactory) },
            { DigitalInputParameterId.OverloadFlag, typeof(SignalOverloadFlagParameterFactory) },
            { DigitalInputParameterId.Status, typeof(SwitchParameterFactory) },
            { DigitalInputParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { DigitalInputParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) }
        };

        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
