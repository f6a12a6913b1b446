using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;

namespace VelneVio.Driver
{
    // storage for the "Stub Settings" directory items
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// ConnectionAddress is free text, while the connection status is a switch.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> parameterFactories =
            new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.ConnectionAddress, typeof(StringParameterFactory)},
                {DeviceParameterId.ConnectionStatus, typeof(SwitchParameterFactory)},
            };
        /// <summary>
        /// One static table is shared by every instance and by any subclass that does not override
        /// this property.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
