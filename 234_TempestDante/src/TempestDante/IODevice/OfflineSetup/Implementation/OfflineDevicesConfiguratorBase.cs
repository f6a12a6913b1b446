/*
 * Base for offline-device configurators. The uid-based lookup, deassign and delete operations and
 * every event are abstract. Driver-based lookup, the full listing, creation, reassignment and
 * reconfiguration throw NotSupportedException, while adding a driver returns null and removing one
 * returns false. The add, remove, create, reassign and reconfigure members are explicit interface
 * implementations, so they are reached only through IConfiguresOfflineDevices and are not virtual.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class OfflineDevicesConfiguratorBase : IConfiguresOfflineDevices
    {
        public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

        public abstract bool DeassignConfiguration(ushort configUid);

        public abstract bool DeleteConfiguration(ushort configUid);

        public abstract void DeleteAllConfigurations();

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

        public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

        public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

        public abstract event EventHandler ConfigurationCollectionChanged;

        protected OfflineDevicesConfiguratorBase() { }

        /// <summary>
        /// Public and not virtual, so a subclass can only hide it with new; every read throws.
        /// </summary>
        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Both arguments are ignored and no configuration is created; callers through the
        /// interface get null.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device, bool? wasEverNetworked)
        {
            return null;
        }

        /// <summary>
        /// Ignores the driver and reports false, so nothing is removed.
        /// </summary>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
        {
            return false;
        }

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification classification)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver device)
        {
            throw new NotSupportedException();
        }

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
        {
            throw new NotSupportedException();
        }
    }
}
