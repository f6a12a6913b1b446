/*
 * Abstract base for IConfiguresOfflineDevices. Lookup by uid, deassignment, deletion and the five
 * configuration events are left abstract for subclasses. Of the fixed members, adding a device
 * returns null and removing one returns false. AllOfflineDeviceConfigurations,
 * CreateConfiguration, lookup by driver, ReassignConfiguration and Reconfigure throw
 * NotSupportedException. The add, create, reassign, remove and reconfigure members are explicit,
 * so they are callable only through the interface.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
	internal abstract class ConnectionFactoryBuilderType : IConfiguresOfflineDevices
	{
		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		protected ConnectionFactoryBuilderType()
		{
		}

		public abstract bool DeassignConfiguration(ushort configUid);

		ISpecifiesOfflineDevice PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.AddDanteDevice(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDevice)
		{
			return null;
		}

		ISpecifiesOfflineDevice PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.CreateConfiguration(DanteDeviceClassification danteDeviceClassification)
		{
			throw new NotSupportedException();
		}

		public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver)
		{
			throw new NotSupportedException();
		}

		bool PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			throw new NotSupportedException();
		}

		bool PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.RemoveDanteDevice(PRIRORA.TempestDante.IODevice.DanteDeviceDriver danteDevice)
		{
			return false;
		}

		bool PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation.IConfiguresOfflineDevices.Reconfigure(ushort configUid, Capabilities capabilities)
		{
			throw new NotSupportedException();
		}

		public abstract bool DeleteConfiguration(ushort configUid);

		public abstract void DeleteAllConfigurations();

		/// <summary>
		/// The offline-setup init components in this namespace subscribe through the interface.
		/// They use ConfigurationAdded, ConfigurationUpdated and ConfigurationDeleted to regroup
		/// devices, transfer routes on replacement and unmake routes of deleted devices, so
		/// implementations must raise these with the affected drivers.
		/// </summary>
		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

		public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

		public abstract event EventHandler ConfigurationCollectionChanged;
	}
}
