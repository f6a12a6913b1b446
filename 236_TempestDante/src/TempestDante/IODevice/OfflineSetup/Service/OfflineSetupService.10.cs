/*
 * Implements the offline device setup service as a single WCF instance that clients call to list,
 * create, delete, reassign, deassign and reconfigure offline Dante device configurations. Each
 * operation reaches its collaborators through static properties that read
 * OfflineSetupBootstrapComponent.Instance, so that component must be composed before the service
 * is constructed. Operations resolve names to classifications or drivers, hand the work to the
 * configurator, trace the outcome, and report failure as null or false rather than throwing. The
 * constructor subscribes to the configurator's change events and forwards each one to clients
 * through MakeAnnouncement; Dispose removes those subscriptions.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.ServiceModel;
using System.Runtime.CompilerServices;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// One instance serves every client with concurrent calls allowed, so operations and event
	/// handlers can run at the same time and share only the static collaborators.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
					 ConcurrencyMode = ConcurrencyMode.Multiple,
					 AddressFilterMode = AddressFilterMode.Any,
					 MaxItemsInObjectGraph = Int32.MaxValue)]
	internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>,
												IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// Returned by OfflineSetupServiceVersion so a client can check which protocol it is
		/// talking to.
		/// </summary>
		public const int ProtocolVersion = 1;
		private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";
		private static readonly SeverityTraceSource traceSource
			= new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService");

		public OfflineSetupService()
			: base(ServiceName, traceSource)
		{
			// The configurator is reached through the shared bootstrap object and can outlive this
			// service, so these handlers stay attached until Dispose removes them.
			Configurator.ConfigurationAdded += OnConfigurationAdded;
			Configurator.ConfigurationDeleted += OnConfigurationDeleted;
			Configurator.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
			Configurator.ConfigurationUpdated += OnConfigurationUpdated;
			Configurator.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
		}

		/// <summary>
		/// Unsubscribing stops the configurator from holding and calling a disposed service; the
		/// finally block makes base disposal run even if an unsubscription throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					Configurator.ConfigurationAdded -= OnConfigurationAdded;
					Configurator.ConfigurationDeleted -= OnConfigurationDeleted;
					Configurator.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
					Configurator.ConfigurationUpdated -= OnConfigurationUpdated;
					Configurator.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#region Imported components

		private static IConfiguresOfflineDevices Configurator
		{
			get { return OfflineSetupBootstrapComponent.Instance.OfflineDevicesConfigurator; }
		}

		/// <summary>
		/// Importing the bootstrap component, even though the argument is ignored, makes MEF create
		/// it, and so set Instance, before this descriptor exists.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class Descriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
		{
			[ImportingConstructor]
			private Descriptor([Import] OfflineSetupBootstrapComponent ignored)
			{
			}
		}

		/// <summary>
		/// Public, unlike the other accessors here, and read from the same shared bootstrap object.
		/// </summary>
		public static IAppliesOfflineDevicesSettings SettingsApplier
		{
			get { return OfflineSetupBootstrapComponent.Instance.OfflineDevicesSettingsApplier; }
		}

		private static DeviceClassificationsResolver ClassificationsResolver
		{
			get { return OfflineSetupBootstrapComponent.Instance.ClassificationsResolver; }
		}

		private static DeviceDriverLookup DriverLookup
		{
			get { return OfflineSetupBootstrapComponent.Instance.DriverLookup; }
		}

		private static SupportedDeviceClassificationsProvider ClassificationsProvider
		{
			get { return OfflineSetupBootstrapComponent.Instance.ClassificationsProvider; }
		}

		#endregion

		#region Operation Implementations

		private static DanteDeviceClassification ResolveClassification(string name)
		{
			return ClassificationsResolver.ResolveNameToClassification(name, true);
		}

		/// <summary>
		/// Without a configuration, this returns the first driver found for the device. With one,
		/// it returns the first driver that the configuration's device-link contract accepts. It
		/// returns null when no driver qualifies.
		/// </summary>
		private static DanteDeviceDriver ResolveDeviceDriver(string device, ISpecifiesOfflineDevice configuration = null)
		{
			DanteDeviceDriver[] drivers = DriverLookup.GetDeviceDrivers(device, true);
			return (configuration == null)
					   ? drivers.FirstOrDefault()
					   : drivers.FirstOrDefault(driver => IsContractuallyValid(configuration,
																			   driver));
		}

		/// <summary>
		/// If the classification name does not resolve, any classification is accepted and the
		/// first driver wins. Otherwise only a driver whose classification equals the resolved one
		/// is returned, or null.
		/// </summary>
		private static DanteDeviceDriver ResolveDeviceDriver(string device, string classificationName)
		{
			DanteDeviceDriver[] drivers = DriverLookup.GetDeviceDrivers(device, true);
			var classification = ResolveClassification(classificationName);
			return (classification == null)
					   ? drivers.FirstOrDefault()
					   : drivers.FirstOrDefault(driver => driver.Classification.Equals((Classification)classification));
		}

		private static ISpecifiesOfflineDevice GetConfiguration(DanteDeviceDriver driver)
		{
			return Configurator.GetOfflineDeviceConfiguration(driver);
		}

		/// <summary>
		/// Callers pass their name explicitly, so the warning names the operation whose UID lookup
		/// failed; the result may be null.
		/// </summary>
		private static ISpecifiesOfflineDevice GetConfiguration(ushort uid, [CallerMemberName]string caller = "")
		{
			var configuration = Configurator.GetOfflineDeviceConfiguration(uid);
			if (configuration == null)
				traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.",
									   caller, uid);
			return configuration;
		}

		private static bool IsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
		{
			return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
		}

		/// <summary>
		/// Returns null for null arguments or for a UID with no configuration; ConfigUId is cast to
		/// ushort to match the UID type used here.
		/// </summary>
		private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs e)
		{
			if (e == null) return null;
			var configuration = GetConfiguration((ushort)e.ConfigUId, "BuildOfflineDevice");
			return configuration == null ? null : configuration.BuildOfflineDevice();
		}

		#endregion

		#region IOfflineSetupService Members

		int IOfflineSetupService.OfflineSetupServiceVersion()
		{
			return ProtocolVersion;
		}

		string[] IOfflineSetupService.GetSupportedDeviceClassifications()
		{
			// Each supported classification is cast to Classification to read its Name, so clients
			// receive plain strings they can pass back to the create operations.
			return ClassificationsProvider.AllSupportedDeviceClassifications.Select(classification => ((Classification)classification).Name).ToArray();
		}

		OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
		{
			// Builds a fresh OfflineDevice for every configuration, so the array reflects the
			// configurator's state at the time of the call.
			return Configurator.AllOfflineDeviceConfigurations.Select(configuration => configuration.BuildOfflineDevice()).ToArray();
		}

		#endregion

		#region ConfigurationUtilitySvc

		/// <summary>
		/// Fails with null when the name does not resolve or the configurator returns no
		/// configuration; otherwise it returns the device built from the new configuration.
		/// </summary>
		OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
		{
			var classification = ResolveClassification(classificationName);
			if (classification == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to resolve a valid Dante device classification from \"{0}\".",
									   classificationName);
				return null;
			}

			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Creating new offline Dante device configuration with classification {0}.",
										 classification);

			var configuration = Configurator.CreateConfiguration(classification);
			if (configuration == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to create a new unassigned offline device configuration ({0}).",
									   classification);
				return null;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
								   "Prepared new unassigned offline device configuration {0}.",
								   configuration);
			return configuration.BuildOfflineDevice();
		}

		OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string device, string classificationName)
		{
			// The classification narrows the choice when the device has drivers of several
			// classifications; an unknown name falls back to the device's first driver.
			var driver = ResolveDeviceDriver(device, classificationName);
			if (driver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to resolve \"{0}\" to a Dante device driver.",
									   device);
				return null;
			}

			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Creating offline device configuration for Dante device {0}.",
										 driver);

			var configuration = Configurator.AddDanteDevice(driver);
			if (configuration == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to create a new configuration for Dante device driver: \"{0}\".",
									   device);
				return null;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
								   "Prepared new offline device configuration assigned to device driver: {0}.",
								   device);
			return configuration.BuildOfflineDevice();
		}

		bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
		{
			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Deleting offline Dante device configuration with UID {0}.",
										 uid);
			if (!Configurator.DeleteConfiguration(uid))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to delete any device configuration with UID {0}.",
									   uid);
				return false;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
								   "Deleted device configuration with UID {0}.",
								   uid);
			return true;
		}

		/// <summary>
		/// The steps run in order: find the configuration, find a driver its contract accepts,
		/// check that no configuration already holds that driver, then reassign. The first step
		/// that fails returns false.
		/// </summary>
		bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string device)
		{
			var configuration = GetConfiguration(uid, "ReassignOfflineDevice");
			if (configuration == null)
				return false;

			var driver = ResolveDeviceDriver(device, configuration);
			if (driver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to resolve \"{0}\" to a Dante device driver.",
									   device);
				return false;
			}

			// Any existing holder blocks the call, including this same configuration; reassigning
			// a device to the configuration that already holds it therefore returns false.
			var existing = GetConfiguration(driver);
			if (existing != null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed due to an existing assignment of specified device to offline device configuration at {0}.",
									   existing.Uid);
				return false;
			}

			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Reassigning [{0}] with {1}.",
										 configuration,
										 driver);

			if (!Configurator.ReassignConfiguration(uid, driver))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to reassign offline device configuration {0}.",
									   configuration.Uid);
				return false;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
								   "Reassigned offline device configuration {0}.",
								   configuration.Uid);
			return true;
		}

		bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
		{
			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Deassigning offline Dante device configuration with UID {0}.",
										 uid);
			if (!Configurator.DeassignConfiguration(uid))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to deassign at UID {0}.",
									   uid);
				return false;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
								   "Unmade assignment at {0}.",
								   uid);
			return true;
		}

		/// <summary>
		/// Only a configuration that is not networked and has a linked device can be reconfigured;
		/// the new capabilities are built from the requested input and output counts.
		/// </summary>
		bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputs,
																	  uint outputs)
		{
			var configuration = GetConfiguration(uid, "ConfigureGenericDeviceConfiguration");
			if (configuration == null)
				return false;

			if (configuration.IsNetworked)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Cannot reconfigure generic device at {0} because it is flagged as networked.",
									   configuration);
				return false;
			}

			if (configuration.LinkedDevice == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
									   "No device to reconfigure at {0}.",
									   configuration);
				return false;
			}

			// In the default unchecked context, counts above Int32.MaxValue become negative when
			// cast to int.
			var capabilities = new Capabilities(false, (int)inputs, (int)outputs);

			traceSource.TraceEventAlways(TraceEventType.Information, 0,
										 "Reconfiguring [{0}] with {1}.",
										 configuration,
										 capabilities);

			if (!Configurator.Reconfigure(uid, capabilities))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0,
									   "Failed to reconfigure offline device configuration {0}.",
									   uid);
				return false;
			}

			traceSource.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", uid, inputs, outputs);
			return true;
		}

		#endregion

		#region Device manager operation notifications

		/// <summary>
		/// A new configuration is announced only if it can be looked up again by its UID; otherwise
		/// clients receive nothing.
		/// </summary>
		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			var device = BuildOfflineDevice(e);
			if (device != null)
				MakeAnnouncement((callback) => callback.HandleNewConfigurationPrepared(device));
		}

		/// <summary>
		/// Sends only the UID and performs no lookup, so clients are told even though the
		/// configuration no longer exists; the event arguments are not null-checked here.
		/// </summary>
		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			MakeAnnouncement((callback) => callback.HandleConfigurationDeleted((ushort)e.ConfigUId));
		}

		/// <summary>
		/// Carries no device data; clients are told only that the collection changed.
		/// </summary>
		private void OnConfigurationCollectionChanged(object sender, EventArgs e)
		{
			MakeAnnouncement((callback) => callback.HandleCollectionUpdated());
		}

		/// <summary>
		/// Whole-configuration updates and property changes below both reach clients as the same
		/// HandleConfigurationUpdated call, carrying a freshly built device.
		/// </summary>
		private void OnConfigurationUpdated(object sender, ConfigurationEventArgs e)
		{
			var device = BuildOfflineDevice(e);
			if (device != null)
				MakeAnnouncement((callback) => callback.HandleConfigurationUpdated(device));
		}

		private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e)
		{
			var device = BuildOfflineDevice(e);
			if (device != null)
				MakeAnnouncement((callback) => callback.HandleConfigurationUpdated(device));
		}

		#endregion
	}
}
