/*
 * Maps each device-level parameter id to its factory type. Ids 0 to 3 cover an integer value, a
 * logical-or value and the device's owner name and ownership state. Ids 4 to 9 are bulk ownership
 * actions, and ids 10 and 11 are a switch and a device reset.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    /// <summary>
    /// The class is not sealed, unlike the other lookups here, so a subclass could override
    /// ParameterFactories.
    /// </summary>
    internal class DeviceParameterFactoryLookup : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// Ids 4 to 6 and ids 7 to 9 map to the same three ownership factory types in the same
        /// order, so those two id ranges get identically built parameters. Keys are numeric casts
        /// that must track DeviceParameterId.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> factories = new Dictionary<DeviceParameterId, Type>() {
            {
                (DeviceParameterId)0,
                typeof(IntParameterFactory)
            },
            {
                (DeviceParameterId)1,
                typeof(LogicalOrParameterFactory)
            },
            {
                (DeviceParameterId)2,
                typeof(OwnerNameDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)3,
                typeof(LocalOwnershipStateDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)4,
                typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)5,
                typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)6,
                typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)7,
                typeof(OwnAllUnownedDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)8,
                typeof(OwnOrTakeAllDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)9,
                typeof(ReleaseAllOwnedDomainsDeviceParameter.Factory)
            },
            {
                (DeviceParameterId)10,
                typeof(SwitchParameterFactory)
            },
            {
                (DeviceParameterId)11,
                typeof(ResetDeviceMacroDeviceParameter.Factory)
            }
        };

        /// <summary>
        /// Returns the shared static map, so every instance sees the same table.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get
            {
                return DeviceParameterFactoryLookup.factories;
            }
        }
    }
}
