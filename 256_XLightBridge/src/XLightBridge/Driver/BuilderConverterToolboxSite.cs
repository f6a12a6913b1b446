/*
 * Gives the base parameter-factory lookup a map from device parameter id to type that holds no
 * entries, so no id is linked to a type here.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.XLightBridge;
using System;
using System.Collections.Generic;

namespace XLightBridge.Driver
{
    /// <inheritdoc />
    internal class BuilderConverterToolboxSite : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Static, so every instance shares this one map.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> queryHeader = new Dictionary<DeviceParameterId,Type>();

        /// <inheritdoc />
        public BuilderConverterToolboxSite() : base()
        {
        }

        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => queryHeader;
    }
}
