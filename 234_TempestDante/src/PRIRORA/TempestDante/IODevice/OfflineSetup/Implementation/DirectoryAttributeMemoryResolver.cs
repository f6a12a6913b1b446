/*
 * Abstract base for the offline device configuration service. Lookup by UID, deassign, the
 * deletions and all change events are left abstract for subclasses. The other members have fixed
 * behaviour. Creating, reassigning and reconfiguring configurations, listing all of them and
 * lookup by driver throw NotSupportedException. Adding and removing Dante devices are inert stubs.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.JalveVik.Device;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    internal abstract class DirectoryAttributeMemoryResolver : IConfiguresOfflineDevices
    {
		public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);
        public abstract bool                 DeassignConfiguration(ushort configUid);
        public abstract bool                 DeleteConfiguration(ushort configUid);
        public abstract void                 DeleteAllConfigurations();
		public abstract event EventHandler<ConfigurationEventArgs>		 ConfigurationAdded;
		public abstract event EventHandler<ConfigurationEventArgs>		 ConfigurationDeleted;
		public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;
		public abstract event EventHandler<ConfigurationEventArgs>		 ConfigurationPropertiesChanged;
        public abstract event EventHandler                              ConfigurationCollectionChanged;

		/// <summary>
		/// This property always throws, and subclasses cannot change that because it is not
		/// virtual.
		/// </summary>
		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
            => throw new NotSupportedException();

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
            => throw new NotSupportedException();

        /// <summary>
        /// Always returns null, so callers of the interface must read a null result as no
        /// configuration having been added.
        /// </summary>
        ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device, bool? wasNetworked)
            => null;

        /// <summary>
        /// Always reports that no device was removed.
        /// </summary>
        bool IConfiguresOfflineDevices.RemoveDanteDevice(DanteDeviceDriver device)
            => false;

        ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification settings)
            => throw new NotSupportedException();

        bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, DanteDeviceDriver device)
            => throw new NotSupportedException();

        bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
            => throw new NotSupportedException();
    }
}
