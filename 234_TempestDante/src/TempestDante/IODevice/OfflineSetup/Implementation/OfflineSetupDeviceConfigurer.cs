/*
 * Abstract base for offline-device configurers. Subclasses supply the uid-based lookup, deassign
 * and delete operations and all change events; the rest of the interface is fixed here. Collection
 * access, driver-based lookup, creation, reassignment and reconfiguration throw
 * NotSupportedException. Adding a driver returns null and removing one returns false, so callers
 * of those two get a no-op result rather than an exception.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using System;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class OfflineSetupDeviceConfigurer : IConfiguresOfflineDevices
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

		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => throw new NotSupportedException();

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// These are explicit interface implementations, reachable only through
		/// IConfiguresOfflineDevices, and a subclass cannot override them.
		/// </summary>
		ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(DanteDeviceDriver device, bool? wasEverNetworked)
		{
			return null;
		}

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
