/*
 * Declares factory types for the device-level parameters keyed by CompensatedDeviceParameterId and
 * exports them to MEF as a shared ParameterFactoryLookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Control;
using PRIRORA.SB_32_24;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_32_24.Driver
{
    [Export(typeof(ParameterFactoryLookup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CompensatedDeviceParameterFactoryLookup : ParameterFactoryLookup<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// ModuleError and ModuleOvercurrent are both built by LogicalOrParameterFactory. Trim here
        /// is a device-wide integer built by IntParameterFactory. The two ownership ids use the
        /// same nested factories as the analogue input tables.
        /// </summary>
        private static readonly Dictionary<CompensatedDeviceParameterId, Type> parameterFactories = new Dictionary<CompensatedDeviceParameterId, Type>
        {
            { CompensatedDeviceParameterId.Trim, typeof(IntParameterFactory) },
            { CompensatedDeviceParameterId.ModuleError, typeof(LogicalOrParameterFactory) },
            { CompensatedDeviceParameterId.ModuleOvercurrent, typeof(LogicalOrParameterFactory) },

            { CompensatedDeviceParameterId.Ownership_Owner, typeof(OwnerNameDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.Ownership_LocalState, typeof(LocalOwnershipStateDeviceParameter.Factory) },
            { CompensatedDeviceParameterId.CueClearedByOwnershipLoss, typeof(SwitchParameterFactory) }
        };

        protected override Dictionary<CompensatedDeviceParameterId, Type> ParameterFactories => parameterFactories;
    }
}
