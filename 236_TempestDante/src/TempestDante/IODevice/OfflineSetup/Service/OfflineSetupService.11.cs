/*
 * Exposes offline Dante device configurations to remote clients as a WCF service with a callback
 * channel. Each operation resolves classifications or drivers through static accessors that read
 * PathConverterBuilderType.Instance, forwards the change to the configurator, traces the outcome,
 * and reports failure as null or false rather than throwing. The constructor subscribes to five
 * configurator events and relays each one to clients through the base class's MakeAnnouncement.
 * Dispose removes those subscriptions. Devices sent to clients are always snapshots built by
 * BuildOfflineDevice from a configuration.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;

using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;

using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;


namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// Single gives one shared instance for every client, and Multiple lets its calls run on
	/// several threads at once, so all state reached here is shared across concurrent requests.
	/// MaxItemsInObjectGraph at int.MaxValue lifts the serializer's item limit, so large device
	/// arrays can be returned.
	/// </summary>
	[ServiceBehavior(
	  InstanceContextMode = InstanceContextMode.Single,
	  ConcurrencyMode     = ConcurrencyMode.Multiple,
	  AddressFilterMode   = AddressFilterMode.Any,
	  MaxItemsInObjectGraph = int.MaxValue)]
	internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService
	{
		public const int valuesPosition = 1;
		/// <summary>
		/// Used both as the service name given to the base class and as the name of the trace
		/// source.
		/// </summary>
		private const string serviceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";
		/// <summary>
		/// Static, so the static helpers below can trace without an instance.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(OfflineSetupService.serviceName, true);

		/// <summary>
		/// The subscriptions link this instance to the configurator's events until Dispose removes
		/// them.
		/// </summary>
		public OfflineSetupService() : base(OfflineSetupService.serviceName, OfflineSetupService.traceSource)
		{
			Configurator.ConfigurationAdded             += this.OnConfigurationAdded;
			Configurator.ConfigurationDeleted           += this.OnConfigurationDeleted;
			Configurator.ConfigurationCollectionChanged += this.OnConfigurationCollectionChanged;
			Configurator.ConfigurationUpdated           += this.OnConfigurationUpdated;
			Configurator.ConfigurationPropertiesChanged += this.OnConfigurationPropertiesChanged;
		}

		protected override void Dispose(bool disposing)
		{
			try {
				// Handlers are removed only on explicit disposal. The finally block lets base
				// disposal run even if removing one throws.
				if (disposing) {
					Configurator.ConfigurationAdded             -= this.OnConfigurationAdded;
					Configurator.ConfigurationDeleted           -= this.OnConfigurationDeleted;
					Configurator.ConfigurationCollectionChanged -= this.OnConfigurationCollectionChanged;
					Configurator.ConfigurationUpdated           -= this.OnConfigurationUpdated;
					Configurator.ConfigurationPropertiesChanged -= this.OnConfigurationPropertiesChanged;
				}
			} finally {
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Each access reads PathConverterBuilderType.Instance again rather than caching it.
		/// </summary>
		private static IConfiguresOfflineDevices
		Configurator {
			get { return PathConverterBuilderType.Instance.CleanQueueAndClearCommand; }
		}

		public static IAppliesOfflineDevicesSettings
		ListTeltanex {
			get { return PathConverterBuilderType.Instance.CloseTemplateAndClearCommand; }
		}

		private static DeviceClassificationsResolver
		ClassificationsResolver {
			get { return PathConverterBuilderType.Instance.OrderMenuItemAndClearCommand; }
		}

		private static DeviceDriverLookup
		DriverLookup {
			get { return PathConverterBuilderType.Instance.SelectAssemblyAndClearCommand; }
		}

		private static SupportedDeviceClassificationsProvider
		ClassificationsProvider {
			get { return PathConverterBuilderType.Instance.BatchBuildTeltanexAndClearCommand; }
		}

		private static DanteDeviceClassification
		ResolveClassification(string classificationName)
		{
			// The result may be null, and each caller checks for that.
			return OfflineSetupService.ClassificationsResolver.ResolveNameToClassification(classificationName, true);
		}

		/// <summary>
		/// With no configuration this takes the first driver found for the name. With one, it takes
		/// the first driver whose contract check passes. For example, if drivers [A, B] are found
		/// and A fails the contract, B is returned. It returns null when none qualify.
		/// </summary>
		private static DanteDeviceDriver
		FindDeviceDriver(string driverName, ISpecifiesOfflineDevice configuration = null)
		{
			var deviceDrivers = OfflineSetupService.DriverLookup.GetDeviceDrivers(driverName, true);

			return (configuration == null)
			  ? deviceDrivers.FirstOrDefault()
			  : deviceDrivers.FirstOrDefault(driver => OfflineSetupService.IsContractuallyValid(configuration, driver));
		}

		private static DanteDeviceDriver
		FindDeviceDriverOfClassification(string driverName, string classificationName)
		{
			var deviceDrivers = OfflineSetupService.DriverLookup.GetDeviceDrivers(driverName, true);

			var classification = OfflineSetupService.ResolveClassification(classificationName);

			// If the classification name does not resolve, the match falls back to the first
			// driver with that name, whatever its classification.
			return (classification == null)
			  ? deviceDrivers.FirstOrDefault()
			  : deviceDrivers.FirstOrDefault(driver => driver.Classification.Equals(classification));
		}

		private static ISpecifiesOfflineDevice
		GetConfigurationOfDriver(DanteDeviceDriver driver)
		{
			return OfflineSetupService.Configurator.GetOfflineDeviceConfiguration(driver);
		}

		/// <summary>
		/// Callers pass their own name explicitly, so the warning names the operation that asked. A
		/// missing configuration is traced as a warning and returned as null, leaving the error
		/// handling to the caller.
		/// </summary>
		private static ISpecifiesOfflineDevice
		GetConfiguration(ushort uid, [CallerMemberName] string callerName = "")
		{
			var configuration = OfflineSetupService.Configurator.GetOfflineDeviceConfiguration(uid);

			if (configuration == null)
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", callerName, uid);

			return configuration;
		}

		private static bool
		IsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
		{
			return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
		}

		private static OfflineDevice
		CreateOfflineDevice(ConfigurationEventArgs e)
		{
			if (e == null)
				return null;

			var uid = (ushort)e.ConfigUId;
			// The step name "BuildOfflineDevice" is passed so the warning identifies the
			// event-driven build.
			var configuration = OfflineSetupService.GetConfiguration(uid, "BuildOfflineDevice");

			if (configuration == null)
				return null;

			return configuration.BuildOfflineDevice();
		}

		int
		IOfflineSetupService.OfflineSetupServiceVersion()
		{
			return 1;	// IMPORTANT!  Changes to offline-device service API must increment this.
		}

		string[]
		IOfflineSetupService.GetSupportedDeviceClassifications()
		{
			// Names are returned in the order the provider lists the classifications.
			var supportedClassifications = OfflineSetupService.ClassificationsProvider.AllSupportedDeviceClassifications;

			return supportedClassifications.Select(GetClassificationName).ToArray();
		}

		OfflineDevice[]
		IOfflineSetupService.GetOfflineDevices()
		{
			var configurations = OfflineSetupService.Configurator.AllOfflineDeviceConfigurations;
			var devices        = configurations.Select(ToOfflineDevice);
			// ToArray builds the result now, so the reply holds fixed snapshots and not a lazy
			// query over the configurator's collection.
			var deviceArray    = devices.ToArray();

			return deviceArray;
		}

		/// <summary>
		/// The user action is traced before creation is tried, so the request is recorded even if
		/// creation fails. A failure at either resolution or creation is traced as an error and
		/// returns null.
		/// </summary>
		OfflineDevice
		IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
		{
			var classification = OfflineSetupService.ResolveClassification(classificationName);
			if (classification == null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
				return null;
			}

			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);
			var configuration = OfflineSetupService.Configurator.CreateConfiguration(classification);
			if (configuration == null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
				return null;
			}

			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", configuration);
			return configuration.BuildOfflineDevice();
		}

		OfflineDevice
		IOfflineSetupService.CreateAssignedOfflineDevice(string driverName, string classificationName)
		{
			// The driver must match the name and, when the classification resolves, the
			// classification too.
			var driver = OfflineSetupService.FindDeviceDriverOfClassification(driverName, classificationName);
			if (driver == null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driverName);
				return null;
			}

			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", driver);
			var configuration = OfflineSetupService.Configurator.AddDanteDevice(driver);
			if (configuration == null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", driverName);
				return null;
			}

			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", driverName);
			return configuration.BuildOfflineDevice();
		}

		bool
		IOfflineSetupService.DeleteOfflineDevice(ushort uid)
		{
			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information,0, "Deleting offline Dante device configuration with UID {0}." ,uid);
			// Success comes only from the configurator's result; this method does not check first
			// that the UID exists.
			var deleted = OfflineSetupService.Configurator.DeleteConfiguration(uid);

			if (!deleted)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error,0, "Failed to delete any device configuration with UID {0}." , uid);
				return false;
			}

			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information,0, "Deleted device configuration with UID {0}.", uid);

			return true;
		}

		/// <summary>
		/// Checks run in this order: the configuration must exist, the name must resolve to a
		/// driver that the configuration's contract accepts, and that driver must not already be
		/// assigned. The configurator is asked to change anything only after all three pass.
		/// </summary>
		bool
		IOfflineSetupService.ReassignOfflineDevice(ushort uid, string driverName)
		{
			const string methodName = "ReassignOfflineDevice";

			var configuration = OfflineSetupService.GetConfiguration(uid, methodName);
			if (configuration == null)
				return false;

			var driver = OfflineSetupService.FindDeviceDriver(driverName, configuration);
			if (driver == null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driverName);
				return false;
			}

			// Any existing assignment of the driver blocks the reassignment, even one to this same
			// configuration, because the UID is not compared.
			var existing = OfflineSetupService.GetConfigurationOfDriver(driver);
			if (existing != null)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", existing.Uid);
				return false;
			}

			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", configuration, driver);
			var reassigned = OfflineSetupService.Configurator.ReassignConfiguration(uid, driver);
			if (!reassigned)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to reassign offline device configuration {0}.", configuration.Uid);
				return false;
			}

			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", configuration.Uid);
			return true;
		}

		bool
		IOfflineSetupService.DeassignOfflineDevice(ushort uid)
		{
			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", uid);

			// As with delete, the outcome comes entirely from the configurator's boolean.
			var deassigned = OfflineSetupService.Configurator.DeassignConfiguration(uid);
			if (!deassigned)
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to deassign at UID {0}.", uid);
				return false;
			}

			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", uid);
			return true;
		}

		bool
		IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputCount, uint outputCount)
		{
			// Only non-networked configurations that have a linked device can have their channel
			// counts changed.
			var configuration = OfflineSetupService.GetConfiguration(uid,"ConfigureGenericDeviceConfiguration");

			if (configuration == null)
				return false;

			if ( configuration.IsNetworked) {
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error,0,"Cannot reconfigure generic device at {0} because it is flagged as networked.",configuration);
				return false;
			}

			var linkedDevice = configuration.LinkedDevice;

			if (linkedDevice == null) {
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error,0,"No device to reconfigure at {0}.",configuration);
				return false;
			}

			// The unsigned counts are cast to int for Capabilities.
			var capabilities = new Capabilities(false, (int)inputCount, (int)outputCount);

			SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information,0,"Reconfiguring [{0}] with {1}.",configuration,capabilities);
			if (!OfflineSetupService.Configurator.Reconfigure(uid,capabilities))
			{
				OfflineSetupService.traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to reconfigure device at configuration {0}.", uid);
				return false;
			}

			// The reported counts are the caller's original unsigned values.
			OfflineSetupService.traceSource.TraceEvent(TraceEventType.Information,0,"Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).",uid,inputCount,outputCount);

			return true;
		}

		/// <summary>
		/// The snapshot is built before announcing. If the configuration can no longer be found,
		/// nothing is announced.
		/// </summary>
		private void OnConfigurationAdded(
	  object sender,
	  ConfigurationEventArgs e)
		{
			var device = OfflineSetupService.CreateOfflineDevice(e);
			if (device == null)
				return;

			this.MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(device));
		}

		private void OnConfigurationDeleted(
	  object sender,
	  ConfigurationEventArgs e)
		{
			// Only the UID is sent, since a deleted configuration can no longer produce a
			// snapshot.
			this.MakeAnnouncement(callback => callback.HandleConfigurationDeleted((ushort)e.ConfigUId));
		}

		private void OnConfigurationCollectionChanged(object sender, EventArgs e)
		{
			// A method group is passed, so clients get a notification with no arguments and must
			// fetch the collection again themselves.
			this.MakeAnnouncement(OfflineSetupService.NotifyCollectionUpdated);
		}

		private void OnConfigurationUpdated(
	  object sender,
	  ConfigurationEventArgs e)
		{
			// Same pattern as the added handler: no snapshot means no announcement.
			var device = OfflineSetupService.CreateOfflineDevice(e);
			if (device == null)
				return;

			this.MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
		}

		private void OnConfigurationPropertiesChanged(
	  object sender,
	  ConfigurationEventArgs e)
		{
			// Property changes use the same callback as full updates, so clients cannot tell the
			// two events apart.
			var device = OfflineSetupService.CreateOfflineDevice(e);
			if (device == null)
				return;

			this.MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
		}

		/// <summary>
		/// Method group used by the classification-name projection.
		/// </summary>
		private static string
		GetClassificationName(DanteDeviceClassification classification) {
			return classification.Name;
		}

		/// <summary>
		/// Method group used when listing all offline devices.
		/// </summary>
		private static OfflineDevice
		ToOfflineDevice(ISpecifiesOfflineDevice configuration)
		{
			return configuration.BuildOfflineDevice();
		}

		/// <summary>
		/// Method group passed to MakeAnnouncement when the collection changes.
		/// </summary>
		private static void
		NotifyCollectionUpdated(IOfflineSetupServiceCallback callback)
		{
			callback.HandleCollectionUpdated();
		}

		/// <summary>
		/// Exported through MEF as IDescribesService so the service host can discover this
		/// descriptor. The importing constructor means MEF builds it only when a
		/// PathConverterBuilderType export can be supplied.
		/// </summary>
		[Export(typeof(IDescribesService))]
		private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
		{
			[ImportingConstructor]
			private OfflineSetupServiceDescriptor([Import] PathConverterBuilderType configurator)
			{
			}
		}
	}
}
