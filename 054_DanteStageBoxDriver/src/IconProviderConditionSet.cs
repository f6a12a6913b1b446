/*
 * Supplies the factory type for each device-level parameter id of the stage box to the
 * ParameterFactoryLookup base. The mapping lives in one static dictionary, built at type
 * initialization and returned by reference from ParameterFactories. The class is not sealed, and
 * every instance, including those of any derived class that keeps this override, sees that one
 * table.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;

    internal class IconProviderConditionSet :
        ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Ownership entries pair up across GPI and GPO. GPIAssignAll and GPOAssignAll both use
        /// OwnAllUnownedDomainsDeviceParameter.Factory, the two TakeAll ids use
        /// OwnOrTakeAllDomainsDeviceParameter.Factory, and the two ReleaseAll ids use
        /// ReleaseAllOwnedDomainsDeviceParameter.Factory. MuteGroupA, MuteGroupB and GPIDevSwitch
        /// share MultiSwitchStateParameterFactory, while InsertA and InsertB use
        /// LogicalOrParameterFactory. Compared with the compensated device table, this one adds the
        /// mute groups, the all-domain ownership actions, GPIDevSwitch and the link parameters, and
        /// it has no RxChannelSrcId. Adding a key twice throws when the type initializes.
        /// </summary>
        private static readonly
            Dictionary<DeviceParameterId, System.Type>
            parameterFactories =
                new Dictionary<DeviceParameterId, System.Type>
                {
                    {
                        DeviceParameterId.Counter,
                        typeof(IntParameterFactory)
                    },
                    {
                        DeviceParameterId.MuteEnable,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        DeviceParameterId.InsertA,
                        typeof(LogicalOrParameterFactory)
                    },
                    {
                        DeviceParameterId.MuteGroupA,
                        typeof(MultiSwitchStateParameterFactory)
                    },
                    {
                        DeviceParameterId.MuteGroupB,
                        typeof(MultiSwitchStateParameterFactory)
                    },
                    {
                        DeviceParameterId.InsertB,
                        typeof(LogicalOrParameterFactory)
                    },
                    {
                        DeviceParameterId.GPIDevOwner,
                        typeof(OwnerNameDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPIDevStatus,
                        typeof(LocalOwnershipStateDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPIAssignAll,
                        typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPITakeAll,
                        typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPIReleaseAll,
                        typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPIDevSwitch,
                        typeof(MultiSwitchStateParameterFactory)
                    },
                    {
                        DeviceParameterId.GPOAssignAll,
                        typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPOTakeAll,
                        typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.GPOReleaseAll,
                        typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
                    },
                    {
                        DeviceParameterId.LinkEnable,
                        typeof(SwitchParameterFactory)
                    },
                    {
                        DeviceParameterId.LinkReset,
                        typeof(ResetDeviceMacroDeviceParameter.Factory)
                    }
                };

        public IconProviderConditionSet()
        {
        }

        protected override
            Dictionary<DeviceParameterId, System.Type>
            ParameterFactories
        {
            // Returns the shared dictionary, not a copy, so a change made through it affects all
            // instances.
            get { return parameterFactories; }
        }
    }
}
