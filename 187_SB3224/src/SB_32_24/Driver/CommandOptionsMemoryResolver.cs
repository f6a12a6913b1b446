/*
 * Maps each digital-input parameter id to the factory type that creates that parameter. The base
 * lookup reads this table through the property, which returns the same static dictionary on each
 * call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Exported under the non-generic ParameterFactoryLookup contract as a shared part, so MEF
    /// creates one instance and hands it to every importer of that contract.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( ParameterFactoryLookup ) )]
    internal sealed class CommandOptionsMemoryResolver : ParameterFactoryLookup<DigitalInputParameterId>
    {
        protected override Dictionary<DigitalInputParameterId, Type> ParameterFactories => _parameterFactories;

        /// <summary>
        /// Label and Description share StringParameterFactory. Any id not listed here has no entry,
        /// and a key added twice would make the Add behind this initializer throw during type
        /// initialization.
        /// </summary>
        static readonly Dictionary<DigitalInputParameterId, Type> _parameterFactories =
                new Dictionary<DigitalInputParameterId, Type>
                {
                    { DigitalInputParameterId.Label, typeof ( StringParameterFactory ) },
                    { DigitalInputParameterId.Description, typeof ( StringParameterFactory ) },
                    { DigitalInputParameterId.MeterSlot, typeof ( MeterSlotParameterFactory ) },
                    { DigitalInputParameterId.InputOverload, typeof ( SignalOverloadFlagParameterFactory ) },
                    { DigitalInputParameterId.InputOverloadFlag, typeof ( SwitchParameterFactory ) },
                    { DigitalInputParameterId.OwnerName, typeof ( OwnerNameDeviceParameter.Factory ) },
                    { DigitalInputParameterId.LocalOwnershipState, typeof ( LocalOwnershipStateDeviceParameter.Factory ) }
                };
    }
}
