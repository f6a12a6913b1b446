/*
 * Maps digital-output parameter ids to the factory types that create them, and the property hands
 * the base lookup the same static dictionary each time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;

namespace SB_32_24.Driver
{
    /// <summary>
    /// Exported as a shared ParameterFactoryLookup part, so one instance serves every importer of
    /// that contract.
    /// </summary>
    [PartCreationPolicy( CreationPolicy.Shared )]
    [Export( typeof( ParameterFactoryLookup ) )]
    internal sealed class ProcessTypeMemoryResolver : ParameterFactoryLookup<DigitalOutputParameterId>
    {
        protected override Dictionary<DigitalOutputParameterId, Type> ParameterFactories => _parameterFactories;

        /// <summary>
        /// Name and UrlLink both use StringParameterFactory. IsLocalMuted is a switch, and Overload
        /// goes through the overload-flag factory. A key added twice would throw when the type
        /// initializes.
        /// </summary>
        static readonly Dictionary<DigitalOutputParameterId, Type> _parameterFactories =
                new Dictionary<DigitalOutputParameterId, Type>
                {
                    { DigitalOutputParameterId.Name, typeof ( StringParameterFactory ) },
                    { DigitalOutputParameterId.UrlLink, typeof ( StringParameterFactory ) },
                    { DigitalOutputParameterId.MeterSlot, typeof ( MeterSlotParameterFactory ) },
                    { DigitalOutputParameterId.Overload, typeof ( SignalOverloadFlagParameterFactory ) },
                    { DigitalOutputParameterId.IsLocalMuted, typeof ( SwitchParameterFactory ) },
                };
    }
}
