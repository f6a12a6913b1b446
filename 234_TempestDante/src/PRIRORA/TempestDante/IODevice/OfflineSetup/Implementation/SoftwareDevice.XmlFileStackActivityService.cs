/*
 * Abstract IConfiguresOfflineDevices base in which the members taking a driver, classification or
 * capabilities are not really supported. Listing all configurations, lookup by driver, creation,
 * reassignment and reconfiguration throw NotSupportedException. AddDanteDevice returns null and
 * RemoveDanteDevice returns false without doing anything. Lookup by uid, deassignment, the two
 * deletions and all five configuration events are left abstract for subclasses.
 */
namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
	using System;

	internal abstract class XmlFileStackActivityService : IConfiguresOfflineDevices
	{
		public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(TempestDante.IODevice.DanteDeviceDriver danteDeviceDriver)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Callers always get null, and nothing is added here.
		/// </summary>
		ISpecifiesOfflineDevice IConfiguresOfflineDevices.AddDanteDevice(TempestDante.IODevice.DanteDeviceDriver device, bool? wasEverNetworked)
		{
			return null;
		}

		bool IConfiguresOfflineDevices.RemoveDanteDevice(TempestDante.IODevice.DanteDeviceDriver device)
		{
			return false;
		}

		ISpecifiesOfflineDevice IConfiguresOfflineDevices.CreateConfiguration(TempestDante.IODevice.DanteDeviceClassification classification)
		{
			throw new NotSupportedException();
		}

		bool IConfiguresOfflineDevices.ReassignConfiguration(ushort configUid, TempestDante.IODevice.DanteDeviceDriver device)
		{
			throw new NotSupportedException();
		}

		bool IConfiguresOfflineDevices.Reconfigure(ushort configUid, NetworkTypes.IODevice.Capabilities capabilities)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This uid overload is left to subclasses, while the driver overload above throws.
		/// </summary>
		public abstract ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid);

		public abstract bool DeassignConfiguration(ushort configUid);

		public abstract bool DeleteConfiguration(ushort configUid);

		public abstract void DeleteAllConfigurations();

		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationAdded;

		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationDeleted;

		public abstract event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated;

		public abstract event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged;

		public abstract event EventHandler ConfigurationCollectionChanged;
	}
}
