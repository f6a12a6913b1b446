using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service {
	/// <summary>
	///     Provides the implementation of the <see cref="IOfflineSetupService" /> service contract.
	///     The contract members are invoked by client proxies; the event handlers subscribed
	///     in the constructor notify all clients of configuration changes.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, AddressFilterMode = AddressFilterMode.Any,
		ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
	internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>,
		IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive {
		/// <summary>
		/// This is the service name handed to the base class constructor.
		/// </summary>
		private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService");

		/// <summary>
		/// This separate source is created at Information level, so the "Creating" and "Deleting"
		/// messages can be switched on apart from the main trace.
		/// </summary>
		private static readonly SeverityTraceSource infoTrace =
			new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService(info)",
				SourceLevels.Information);

		/// <summary>
		/// This is the value returned by OfflineSetupServiceVersion, which lets clients check which
		/// contract revision they are talking to.
		/// </summary>
		public const int ServiceVersion = 1;

		private static IConfiguresOfflineDevices configurations;


		/// <inheritdoc />
		public OfflineSetupService() : base(ServiceName, trace) {
			// The service subscribes to all five change events here so it can relay them to every
			// connected client. Each subscription has a matching unsubscription in Dispose; adding
			// an event here without removing it there keeps this instance alive through the static
			// source.
			configurations.ConfigurationAdded += OnConfigurationAdded;
			configurations.ConfigurationDeleted += OnConfigurationDeleted;
			configurations.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
			configurations.ConfigurationUpdated += OnConfigurationUpdated;
			configurations.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing) {
			try {
				// On the finalizer path nothing is unhooked, but the finally block still passes
				// the call to the base class.
				if (!disposing) {
					return;
				}

				// This block unsubscribes the same handlers that the constructor added. The event
				// source is static and outlives the service instance, so a handler left attached
				// would keep announcing to a disposed instance.
				configurations.ConfigurationAdded -= OnConfigurationAdded;
				configurations.ConfigurationDeleted -= OnConfigurationDeleted;
				configurations.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
				configurations.ConfigurationUpdated -= OnConfigurationUpdated;
				configurations.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
			} finally {
				// The base class is always disposed, even if an unsubscription throws.
				base.Dispose(disposing);
			}
		}

		int IOfflineSetupService.OfflineSetupServiceVersion() {
			return ServiceVersion;
		}

		string[] IOfflineSetupService.GetSupportedDeviceClassifications() {
			return Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications
				.Select(classification => classification.Name).ToArray();
		}

		OfflineDevice[] IOfflineSetupService.GetOfflineDevices() {
			return configurations.AllOfflineDeviceConfigurations
				.Select(configuration => configuration.BuildOfflineDevice()).ToArray();
		}

		/// <summary>
		///     Resolves a <see cref="DanteDeviceClassification" /> from the specified name and prepares a new
		///     configuration for an unassigned Dante device of that classification. The new configuration is
		///     translated to a transient <see cref="OfflineDevice" /> object before being returned.
		/// </summary>
		/// <param name="classificationName">The name to resolve to a Dante device classification.</param>
		/// <param name="capabilities">The capabilities of the new configuration, or <see langword="null" />.</param>
		/// <returns>The transient offline Dante device corresponding to the new configuration created.</returns>
		private OfflineDevice CreateUnassignedConfiguration(string classificationName, Capabilities capabilities) {
			var classification = ResolveClassification(classificationName);
			// An unresolved classification produces a logged warning and a null result rather than
			// an exception, so clients must check the return value for null.
			if (classification == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to resolve a valid Dante device classification from \"{0}\"."), new object[] {
						classificationName});
				return null;
			}

			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Creating new offline Dante device configuration with classification {0}."), new object[] {
					classification});
			var configuration = configurations.CreateConfiguration(classification, capabilities);
			if (configuration == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to create a new unassigned offline device configuration ({0})."), new object[] {
						classification});
				return null;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				("Prepared new unassigned offline device configuration {0}."),
				new object[] {configuration});
			return configuration.BuildOfflineDevice();
		}

		OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName) {
			// Null capabilities are handed to CreateConfiguration for classified devices.
			return CreateUnassignedConfiguration(classificationName, null);
		}

		OfflineDevice IOfflineSetupService.CreateUnassignedGenericOfflineDevice(int inputs, int outputs) {
			// Generic devices are created through the classification that the name "Generic"
			// resolves to. Unlike the classified path, they carry explicit input and output
			// counts.
			return CreateUnassignedConfiguration("Generic", new Capabilities(false, inputs,
				outputs));
		}

		/// <summary>
		///     Resolves the specified device name to a <see cref="DanteDeviceDriver" /> and creates a new
		///     configuration for it using the <see cref="IConfiguresOfflineDevices" /> instance.
		///     A transient <see cref="OfflineDevice" /> object is built from the new configuration and returned
		///     by this method.
		/// </summary>
		/// <param name="deviceName">The Dante device string.</param>
		/// <param name="classificationName">The classification name used to narrow the matching device drivers.</param>
		/// <returns>An <see cref="OfflineDevice" /> that represents the created device, or <see langword="null" />.</returns>
		OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceName, string classificationName) {
			var driver = ResolveDeviceDriver(deviceName, classificationName);

			if (driver == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to resolve \"{0}\" to a Dante device driver."), new object[] {deviceName});
				return null;
			}

			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Creating offline device configuration for Dante device {0}."), new object[] {driver});
			var configuration = configurations.AddDanteDevice(driver);
			if (configuration == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to create a new configuration for Dante device driver: \"{0}\"."), new object[] {
						deviceName});
				return null;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				("Prepared new offline device configuration assigned to device driver: {0}."),
				new object[] {deviceName});
			return configuration.BuildOfflineDevice();
		}

		bool IOfflineSetupService.DeleteOfflineDevice(ushort uid) {
			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Deleting offline Dante device configuration with UID {0}."), new object[] {uid});
			if (configurations.DeleteConfiguration(uid)) {
				trace.TraceEvent(TraceEventType.Information, 0,
					("Deleted device configuration with UID {0}."),
					new object[] {uid});
				return true;
			}

			trace.TraceEvent(TraceEventType.Warning, 0,
				("Failed to delete any device configuration with UID {0}."), new object[] {
					uid});
			return false;
		}

		bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string deviceName) {
			var configuration =
				GetConfiguration(uid,
					nameof(IOfflineSetupService.ReassignOfflineDevice));
			if (configuration == null) {
				return false;
			}

			var driver = ResolveDeviceDriverFor(deviceName, configuration);
			if (driver == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to resolve \"{0}\" to a Dante device driver."), new object[] {
						deviceName});
				return false;
			}

			// One driver may back at most one configuration, so reassignment is refused while
			// another configuration already holds this driver.
			var existing = GetConfigurationAssignedTo(driver);
			if (existing != null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed due to an existing assignment of specified device to offline device configuration at {0}."
					), new object[] {existing.Uid});
				return false;
			}

			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Reassigning [{0}] with {1}."), new object[] {configuration, driver});
			// The checks above run first so that the common causes of failure are logged with a
			// specific reason before the store is asked to reassign.
			if (!configurations.ReassignConfiguration(uid, driver)) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to reassign offline device configuration {0}."),
					new object[] {configuration.Uid});
				return false;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				("Reassigned offline device configuration {0}."), new object[] {configuration.Uid});
			return true;
		}

		bool IOfflineSetupService.DeassignOfflineDevice(ushort uid) {
			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Deassigning offline Dante device configuration with UID {0}."),
				new object[] {uid});
			if (configurations.DeassignConfiguration(uid)) {
				trace.TraceEvent(TraceEventType.Information, 0,
					("Unmade assignment at {0}."), new object[] {uid});
				return true;
			}

			trace.TraceEvent(TraceEventType.Warning, 0,
				("Failed to deassign at UID {0}."), new object[] {uid});
			return false;
		}

		/// <summary>
		///     Reconfigures the generic device configuration at the specified UID, changing the number
		///     of inputs and outputs. Networked configurations and configurations without a linked
		///     device are not reconfigured.
		/// </summary>
		/// <param name="uid">The server-scoped unique identifier of the device configuration to reconfigure.</param>
		/// <param name="inputs">The number of inputs.</param>
		/// <param name="outputs">The number of outputs.</param>
		/// <returns>True if reconfigured or False.</returns>
		bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputs,
			uint outputs) {
			var configuration =
				GetConfiguration(uid,
					nameof(IOfflineSetupService.ConfigureGenericDeviceConfiguration));
			if (configuration == null) {
				return false;
			}

			// Networked configurations are rejected before the linked-device check, so a networked
			// configuration is always reported as networked, whatever its link.
			if (configuration.IsNetworked) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Cannot reconfigure generic device at {0} because it is flagged as networked."), new object[] {
						configuration});
				return false;
			}

			if (configuration.LinkedDevice == null) {
				trace.TraceEvent(TraceEventType.Error, 0,
					("No device to reconfigure at {0}."), new object[] {configuration});
				return false;
			}

			// As in CreateUnassignedGenericOfflineDevice, the first Capabilities argument is
			// passed as false.
			var capabilities = new Capabilities(false, (int)inputs,
				(int)outputs);
			infoTrace.TraceEvent(TraceEventType.Information, 0,
				("Reconfiguring [{0}] with {1}."), new object[] {configuration, capabilities});
			// True is returned only when the checks above have passed and Reconfigure reports
			// success.
			if (!configurations.Reconfigure(uid, capabilities)) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("Failed to reconfigure generic device at configuration {0}."), new object[] {uid});
				return false;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				("Reconfigured device at configuration {0} with {1} input(s) and {2} output(s)."), new object[] {
					uid, inputs, outputs});
			return true;
		}

		/// <summary>
		///     Builds a transient representation of the configuration identified by the
		///     <paramref name="e" /> argument and sends it to all clients.
		/// </summary>
		/// <param name="sender">The event source.</param>
		/// <param name="e">The arguments identifying the added configuration.</param>
		private void OnConfigurationAdded(object sender, ConfigurationEventArgs e) {
			var device = ToOfflineDevice(e);
			// Nothing is announced when the configuration cannot be found, so clients are never
			// sent a null device.
			if (device != null) {
				MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(device));
			}
		}

		private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e) {
			// A deletion sends only the UID, because the configuration can no longer be looked up
			// to build a device.
			MakeAnnouncement(callback => callback.HandleConfigurationDeleted((ushort)e.ConfigUId));
		}

		private void OnConfigurationCollectionChanged(object sender, EventArgs e) {
			MakeAnnouncement(callback => callback.HandleCollectionUpdated());
		}

		private void OnConfigurationUpdated(object sender, ConfigurationEventArgs e) {
			var device = ToOfflineDevice(e);
			if (device != null) {
				MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
			}
		}

		private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e) {
			var device = ToOfflineDevice(e);
			if (device != null) {
				// A property change is reported to clients through the same callback as a full
				// update.
				MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
			}
		}

		/// <summary>
		///     Provides lookup of an <see cref="ISpecifiesOfflineDevice" /> at the specified <paramref name="uid" />, logging a warning message if the uid
		///     is not found. The message lists either the compiler generated value of the
		///     <see cref="CallerMemberNameAttribute" />, or the name passed as <paramref name="caller" />.
		/// </summary>
		/// <param name="uid">The UID of the device configuration.</param>
		/// <param name="caller">The name of the caller member calling this method.</param>
		/// <returns>The corresponding configuration instance, if available; otherwise <see langword="null" />.</returns>
		private static ISpecifiesOfflineDevice GetConfiguration(ushort uid,
			[CallerMemberName] string caller = "") {
			// Every lookup by UID goes through this method, so a missing UID is logged with the
			// name of the contract member that asked for it.
			var configuration = configurations.GetOfflineDeviceConfiguration(uid);
			if (configuration == null) {
				trace.TraceEvent(TraceEventType.Warning, 0,
					("{0}: configuration {1} not found."), new object[] {caller,
						uid});
			}

			return configuration;
		}

		private static bool IsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver) {
			return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
		}

		/// <summary>
		///     Resolves the specified name to a <see cref="DanteDeviceClassification" />.
		/// </summary>
		/// <param name="classificationName">The name to resolve.</param>
		/// <returns>The <see cref="DanteDeviceClassification" /> instance, if the classification can be resolved; otherwise <see langword="null" />.</returns>
		private static DanteDeviceClassification ResolveClassification(string classificationName) {
			return DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);
		}

		/// <summary>
		///     Resolves the given device name to a <see cref="DanteDeviceDriver" />. When a configuration is given,
		///     only a driver that is contractually valid for that configuration is returned.
		/// </summary>
		/// <param name="deviceName">The device name to resolve.</param>
		/// <param name="configuration">The configuration the driver must be valid for, or <see langword="null" />.</param>
		/// <returns>The first matching device driver, if any; otherwise <see langword="null" />.</returns>
		private static DanteDeviceDriver ResolveDeviceDriverFor(string deviceName, ISpecifiesOfflineDevice configuration = null) {
			var drivers =
				DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);

			if (configuration == null) {
				// Without a configuration, the first driver that matches the name is returned, in
				// the order the lookup produces them.
				return drivers.FirstOrDefault();
			}

			// With a configuration, a driver is picked only if it satisfies the contract of that
			// configuration's device link. Drivers that match the name but fail the contract are
			// skipped, not reported.
			return drivers.FirstOrDefault(driver => IsContractuallyValid(configuration, driver));
		}

		/// <summary>
		///     Resolves the given device name to a <see cref="DanteDeviceDriver" />. When the classification name
		///     resolves to a <see cref="DanteDeviceClassification" />, only a driver of that classification is returned.
		/// </summary>
		/// <param name="deviceName">The device name to resolve.</param>
		/// <param name="classificationName">The classification name used to narrow the matching drivers.</param>
		/// <returns>The <see cref="DanteDeviceDriver" /> instance, if resolution is satisfied; otherwise <see langword="null" />.</returns>
		private static DanteDeviceDriver ResolveDeviceDriver(string deviceName, string classificationName) {
			var drivers =
				DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
			var classification = ResolveClassification(classificationName);

			bool MatchesClassification(DanteDeviceDriver driver) {
				return driver.Classification.Equals(classification);
			}

			// If the classification name does not resolve, for example because it is null or
			// unknown, the filter is dropped and the first driver matching the device name is
			// taken. A name that does resolve limits the result to drivers of that classification.
			return classification == null ? drivers.FirstOrDefault() : drivers.FirstOrDefault(MatchesClassification);
		}

		private static ISpecifiesOfflineDevice GetConfigurationAssignedTo(DanteDeviceDriver driver) {
			var configuration =
				configurations.GetOfflineDeviceConfiguration(driver);
			return configuration;
		}

		private static OfflineDevice ToOfflineDevice(ConfigurationEventArgs e) {
			// A null event argument yields null, and every handler then skips its announcement.
			if (e == null) {
				return null;
			}

			// Handlers receive only a UID, so the current state of the configuration is looked up
			// again here. The fixed caller name tags the warning when the configuration has
			// already gone by the time the event is handled.
			var configuration =
				GetConfiguration((ushort)e.ConfigUId, "BuildOfflineDevice");
			return configuration?.BuildOfflineDevice();
		}

		[Export(typeof(IDescribesService))]
		private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService,
			IOfflineSetupService> {
			[ImportingConstructor]
			private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices offlineDeviceConfigurations) {
				// MEF calls this importing constructor, and it stores the imported instance in the
				// static field that every service instance shares. The descriptor therefore has to
				// be composed before the first OfflineSetupService is constructed, because the
				// constructor dereferences this field.
				OfflineSetupService.configurations = offlineDeviceConfigurations;
			}
		}
	}
}
