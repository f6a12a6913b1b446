/*
 * Maps each compensated-device parameter id to the factory type that creates it, and exposes that
 * table through the ParameterFactories override.
 */
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
    class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Static, so every instance returns the same dictionary object. Two alert ids share
        /// LogicalOrParameterFactory, so one factory type can serve several ids. The collection
        /// initializer calls Add, so a repeated key would make type initialization throw; an id not
        /// listed has no entry.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> factories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.Temperature, typeof(IntParameterFactory) },
            { CompensatedDeviceParameterId.LocalOwnershipAlert, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.FanServiceAlert, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.OwnerName, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.LocalOwnershipState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.Suspect, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return factories;
            }
        }
    }
}
