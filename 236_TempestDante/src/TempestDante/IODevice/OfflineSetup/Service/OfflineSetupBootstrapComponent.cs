/*
 * Holds the offline-setup collaborators that MEF composes, and makes the one shared object
 * reachable through a static property so that code MEF does not create can still use them. The
 * constructor records itself in Instance and then stores the five imports. Until composition has
 * run it, Instance is null, and any caller that reads a collaborator through it fails.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// Exported both as a server bootstrap component and as its own type, so other parts can import
	/// it directly; the Shared policy gives every importer the same object.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class OfflineSetupBootstrapComponent : IServerBootstrapComponent
	{
		/// <summary>
		/// Written only by the constructor; a second composition would overwrite it with the newer
		/// object.
		/// </summary>
		private static OfflineSetupBootstrapComponent instance;
		private readonly IConfiguresOfflineDevices offlineDevicesConfigurator;
		private readonly IAppliesOfflineDevicesSettings offlineDevicesSettingsApplier;
		private readonly DeviceClassificationsResolver classificationsResolver;
		private readonly DeviceDriverLookup driverLookup;
		private readonly SupportedDeviceClassificationsProvider classificationsProvider;

		/// <summary>
		/// Private, so only MEF can create the component, through this importing constructor.
		/// </summary>
		[ImportingConstructor]
		private OfflineSetupBootstrapComponent([Import] IConfiguresOfflineDevices configurator,
											   [Import] IAppliesOfflineDevicesSettings settingsApplier,
											   [Import] DeviceClassificationsResolver resolver,
											   [Import] DeviceDriverLookup lookup,
											   [Import] SupportedDeviceClassificationsProvider provider)
		{
			Instance = this;
			offlineDevicesConfigurator = configurator;
			offlineDevicesSettingsApplier = settingsApplier;
			classificationsResolver = resolver;
			driverLookup = lookup;
			classificationsProvider = provider;
		}

		public static OfflineSetupBootstrapComponent Instance
		{
			get { return instance; }
			private set { instance = value; }
		}

		#region Imported components

		public IConfiguresOfflineDevices OfflineDevicesConfigurator
		{
			get { return offlineDevicesConfigurator; }
		}

		public IAppliesOfflineDevicesSettings OfflineDevicesSettingsApplier
		{
			get { return offlineDevicesSettingsApplier; }
		}

		public DeviceClassificationsResolver ClassificationsResolver
		{
			get { return classificationsResolver; }
		}

		public DeviceDriverLookup DriverLookup
		{
			get { return driverLookup; }
		}

		public SupportedDeviceClassificationsProvider ClassificationsProvider
		{
			get { return classificationsProvider; }
		}

		#endregion
	}
}
