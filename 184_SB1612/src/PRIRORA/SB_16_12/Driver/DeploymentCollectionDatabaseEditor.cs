/*
 * Maps device-level parameter ids to the factory types that the ParameterFactoryLookup base reads
 * through ParameterFactories. Beside the performance and power entries, it adds chassis and power
 * supply status and the ownership actions over all domains: take all, own or take all, and release
 * all. It also adds compensation capture and reset.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.SB_16_12.Driver {
    class DeploymentCollectionDatabaseEditor : ParameterFactoryLookup<DeviceParameterId> {
        /// <summary>
        /// Each entry of this collection initializer is an Add call, so a repeated key would throw
        /// ArgumentException when the type is first initialised. Both status ids share
        /// MultiSwitchStateParameterFactory, and both power-required ids share
        /// LogicalOrParameterFactory.
        /// </summary>
        private static readonly Dictionary
            <DeviceParameterId, Type>
            outputID =
                new Dictionary
                    <DeviceParameterId, Type>() {
                        {DeviceParameterId.PerformanceLevel, typeof (IntParameterFactory)}, {
                            DeviceParameterId.PerformancePowerRequired,
                            typeof (LogicalOrParameterFactory)
                        }, {
                            DeviceParameterId.ChassisStatus, typeof (MultiSwitchStateParameterFactory)
                        }, {
                            DeviceParameterId.ChassisPowerRequired, typeof (LogicalOrParameterFactory)
                        }, {
                            DeviceParameterId.PowerSupplyStatus, typeof (MultiSwitchStateParameterFactory)
                        }, {DeviceParameterId.Owner, typeof (OwnerNameDeviceParameter.Factory)}, {
                            DeviceParameterId.OwnState,
                            typeof (LocalOwnershipStateDeviceParameter.Factory)
                        }, {DeviceParameterId.TakeAll, typeof (OwnAllUnownedDomainsDeviceParameter.Factory)}, {
                            DeviceParameterId.OwnOrTakeAll,
                            typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)
                        }, {DeviceParameterId.ReleaseAll, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)}, {
                            DeviceParameterId.CaptureCompensation, typeof (SwitchParameterFactory)
                        }, {DeviceParameterId.ResetCompensation, typeof (ResetDeviceMacroDeviceParameter.Factory)}
                    };

        /// <summary>
        /// Returns the shared static table on every call, not a copy.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories => outputID;
    }
}
