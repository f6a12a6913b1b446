/*
 * Provides a ParameterFactoryLookup over DeviceParameterId whose factory table is empty, so no id
 * maps to a factory type.
 */
using PRIRORA.XLightBridge;
using PRIRORA.IODevice.Control;
using System.Collections.Generic;

namespace XLightBridge.Driver
{
    internal class OutlineContextLineContext : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// One static table is shared by all instances.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, System.Type> captionID =
            new Dictionary<DeviceParameterId, System.Type>() {
            };

        protected override Dictionary<DeviceParameterId, System.Type> ParameterFactories
        {
            get { return captionID; }
        }
    }
}
