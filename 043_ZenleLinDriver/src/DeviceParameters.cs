/*
 * Maps parameter identifiers to factory types for three groups: device-level parameters, GPI
 * inputs and GPI outputs. Each class is a ParameterFactoryLookup over its own id enum and returns
 * a static dictionary from ParameterFactories. Each mapping is therefore built once per type and
 * shared by all lookup instances.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.NetworkTypes.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using System;
using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice.Control;

namespace ZenleLin.Driver
{
    internal class ServerProvider : ParameterFactoryLookup<DeviceParameterId>
    {
        /// <summary>
        /// EnableSrc maps to the plain switch factory; NetworkLayout later reads it as a
        /// BoolDeviceParameter to set the Src sub-host's network status. The other four entries
        /// cover domain ownership and device macro reset.
        /// </summary>
        private static readonly Dictionary<DeviceParameterId, Type> _mapping =
            new Dictionary<DeviceParameterId, Type>
            {
                {DeviceParameterId.EnableSrc, typeof (SwitchParameterFactory)},
                {
                    DeviceParameterId.OwnAllUnownedDomains,
                    typeof (OwnAllUnownedDomainsDeviceParameter.Factory)
                },
                {DeviceParameterId.OwnOrTakeAllDomains, typeof (OwnOrTakeAllDomainsDeviceParameter.Factory)},
                {DeviceParameterId.ReleaseAllOwnedDomains, typeof (ReleaseAllOwnedDomainsDeviceParameter.Factory)},
                {
                    DeviceParameterId.ResetDeviceMacro,
                    typeof (ResetDeviceMacroDeviceParameter.Factory)
                }
            };

        public ServerProvider() { }

        /// <summary>
        /// Returns the shared static dictionary itself, so any change to it would affect every
        /// instance.
        /// </summary>
        protected override Dictionary<DeviceParameterId, Type> ParameterFactories
        {
            get { return _mapping; }
        }
    }

    internal sealed class ControlTable : ParameterFactoryLookup<GpiInputParameterId>
    {
        /// <summary>
        /// GPI inputs expose only an enable switch and no ownership parameters, which matches
        /// TextFileService having no ownership enforcer.
        /// </summary>
        private static readonly Dictionary<GpiInputParameterId, Type> _mapping =
            new Dictionary<GpiInputParameterId, Type>
            {
                {GpiInputParameterId.Enabled, typeof (SwitchParameterFactory)}
            };

        public ControlTable()
        {
        }

        protected override Dictionary<GpiInputParameterId, Type> ParameterFactories
        {
            get { return _mapping; }
        }
    }

    internal sealed class FunctionSerializer : ParameterFactoryLookup<GpiOutputParameterId>
    {
        /// <summary>
        /// GPI outputs add owner name and ownership state to the enable switch, which matches
        /// PartitionConverter implementing IOwnable through a local ownership enforcer.
        /// </summary>
        private static readonly Dictionary<GpiOutputParameterId, Type> _mapping =
            new Dictionary<GpiOutputParameterId, Type>
            {
                {GpiOutputParameterId.Enabled, typeof (SwitchParameterFactory)},
                {GpiOutputParameterId.OwnerName, typeof (OwnerNameDeviceParameter.Factory)},
                {GpiOutputParameterId.OwnershipState, typeof (LocalOwnershipStateDeviceParameter.Factory)}
            };

        public FunctionSerializer()
        {
        }

        protected override Dictionary<GpiOutputParameterId, Type> ParameterFactories
        {
            get { return _mapping; }
        }
    }
}
