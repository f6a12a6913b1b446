using System;
using System.Collections.Generic;

using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.IODevice.Control;

namespace SB_32_24.Driver
{

    /// <summary>
    /// Lookup class for device parameters.
    /// </summary>
    /// <seealso cref="ParameterFactoryLookup{ModuleParameterId}"/>
    internal class TeltanexSerializerMethodTree : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Gets the lookup collection of parameter factories.
        /// </summary>
        /// <value>The parameter factories.</value>
        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            // The map is shared statically across instances. IPAddr uses an integer factory.
            // DeviceResetRequired and MacRefresh use a logical-OR factory, so these are combined
            // flags rather than plain switches. This lookup has no MicSelectMode or
            // domain-ownership macros, unlike MemoryQueueMethodTree.
            get { return factories; }
        }

        /// <summary>
        /// Dictionary-based collection of parameter id/type pairs representing
        /// device parameters and their associated factory classes.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.IPAddr, typeof(IntParameterFactory) },
            { CompensatedDeviceParameterId.DeviceResetRequired, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.MacRefresh, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.SpeakerSwitch, typeof(SwitchParameterFactory) },
        };

    }

}
