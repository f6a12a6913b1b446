/*
 * Collects five imported collaborators for the offline setup service and publishes the instance
 * through a static property. Code outside composition, such as the service's static accessors, can
 * then reach them. The MEF container creates it through the importing constructor, which sets
 * Instance and stores each dependency in a read-only field exposed by a getter. The part is shared
 * and exported both as IServerBootstrapComponent and as its own type, so importers within one
 * container get the same object.
 */
using System.ComponentModel.Composition;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice;

using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	// This simply exposes a CLR object reference for this class, also other instances of composable types that are
	// common for multiple services, which can be imported by other hosting applications for other services.
	sealed class OfflineSetupServiceComponents : IServerBootstrapComponent
	{
		/// <summary>
		/// Stays null until the importing constructor runs; readers must not access it before
		/// composition.
		/// </summary>
		private static OfflineSetupServiceComponents instance = null;

		private readonly IConfiguresOfflineDevices _configurationCoordinator;
		private readonly IAppliesOfflineDevicesSettings _configurationStore;
		private readonly DeviceClassificationsResolver _classificationsResolver;
		private readonly DeviceDriverLookup _deviceDriverLookup;
		private readonly SupportedDeviceClassificationsProvider _classificationsProvider;

		[ImportingConstructor]
		OfflineSetupServiceComponents([Import]IConfiguresOfflineDevices configurationCoordinator,
			[Import]IAppliesOfflineDevicesSettings configurationStore,
			[Import]DeviceClassificationsResolver classificationsResolver,
			[Import]DeviceDriverLookup deviceDriverLookup,
			[Import]SupportedDeviceClassificationsProvider supportedDeviceClassificationsProvider)
		{
			// Every construction overwrites the static, so the most recently composed instance is
			// the one the service sees.
			Instance = this;

			_configurationCoordinator = configurationCoordinator;
			_configurationStore = configurationStore;
			_classificationsResolver = classificationsResolver;
			_deviceDriverLookup = deviceDriverLookup;
			_classificationsProvider = supportedDeviceClassificationsProvider;
		}

		public static OfflineSetupServiceComponents Instance
		{
			get
			{
				return instance;
			}
			// Private, so only the constructor can publish an instance.
			private set
			{
				instance = value;
			}
		}

		public IConfiguresOfflineDevices Coordinator
		{
			get
			{
				return _configurationCoordinator;
			}
		}
		public IAppliesOfflineDevicesSettings Store
		{
			get
			{
				return _configurationStore;
			}
		}
		public DeviceClassificationsResolver ClassificationsResolver
		{
			get
			{
				return _classificationsResolver;
			}
		}
		public DeviceDriverLookup DriverLookup
		{
			get
			{
				return _deviceDriverLookup;
			}
		}
		public SupportedDeviceClassificationsProvider ClassificationsProvider
		{
			get
			{
				return _classificationsProvider;
			}
		}
	}
}
