/*
 * Maps device parameter ids to factory types and gives the table to the ParameterFactoryLookup
 * base through the ParameterFactories override.
 */
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.VelneVio;
using PRIRORA.TempestDante.IODevice.Construction;

namespace VelneVio.Driver
{
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Holds two entries: ParentUri uses the string factory and Enable uses the switch factory.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, System.Type> parameterFactories = new Dictionary<DeviceParameterId, System.Type> {
            [DeviceParameterId.ParentUri] = typeof(StringParameterFactory),
            [DeviceParameterId.Enable] = typeof(SwitchParameterFactory),
        };

        protected override Dictionary<DeviceParameterId, System.Type> ParameterFactories => parameterFactories;
    }
}
