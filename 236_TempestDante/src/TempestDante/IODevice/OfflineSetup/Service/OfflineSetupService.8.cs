/*
 * Exposes offline device configuration over a WCF service and relays configuration changes to
 * subscribed clients. Each operation resolves names to classifications or drivers through static
 * accessors that read OfflineSetupServiceComponents.Instance, delegates the change to the
 * coordinator, traces the outcome, and returns a freshly built OfflineDevice or a success flag,
 * with null or false on any failed step. The constructor subscribes to five coordinator events and
 * Dispose unsubscribes them. The handlers turn each event into a MakeAnnouncement call to the
 * client callbacks. The components instance must already be composed before the service is
 * constructed, because the constructor reads ConfigurationCoordinator.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.ServiceModel;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.RemotingFramework;
using PRIRORA.NetworkUtils;

namespace TempestDante.IODevice.OfflineSetup.Service
{
	/// <summary>
	/// One service object serves every client, and calls may run on it in parallel, so the
	/// operations keep no per-call state in fields and rely on the coordinator for shared state.
	/// </summary>
	[ServiceBehavior(
	   InstanceContextMode = InstanceContextMode.Single,
	   ConcurrencyMode = ConcurrencyMode.Multiple,
	   AddressFilterMode = AddressFilterMode.Any,
	   MaxItemsInObjectGraph = Int32.MaxValue)]
	sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive
	{
		// This version number only changes when a change that would affect ABI compatibility is made.
		public const int ServiceVersion = 1;

		/// <summary>
		/// Used both as the token passed to the base service and as the name of the trace sources.
		/// </summary>
		private const string ServiceToken = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(ServiceToken);
		/// <summary>
		/// A separate source at Information level, used here to trace the start of each operation;
		/// outcomes go to traceSource.
		/// </summary>
		private static readonly SeverityTraceSource infoTraceSource = new SeverityTraceSource(ServiceToken + "(info)", SourceLevels.Information);

		/// <summary>
		/// Because the instance mode is Single, these subscriptions are made once for the service.
		/// The coordinator then holds references to this object until Dispose removes them.
		/// </summary>
		public OfflineSetupService() : base(token:ServiceToken, traceSource:traceSource)
		{
			// Subscribe to configuration events.
			ConfigurationCoordinator.ConfigurationAdded += Coordinator_ConfigurationAdded;
			ConfigurationCoordinator.ConfigurationDeleted += Coordinator_ConfigurationDeleted;
			ConfigurationCoordinator.ConfigurationCollectionChanged += Coordinator_ConfigurationCollectionChanged;
			ConfigurationCoordinator.ConfigurationUpdated += Coordinator_ConfigurationUpdated;
			ConfigurationCoordinator.ConfigurationPropertiesChanged += Coordinator_ConfigurationPropertiesChanged;
		}

		/// <summary>
		/// The finally block makes sure the base class is disposed even if removing a handler
		/// throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					// Unsubscribe from configuration events.
					ConfigurationCoordinator.ConfigurationAdded -= Coordinator_ConfigurationAdded;
					ConfigurationCoordinator.ConfigurationDeleted -= Coordinator_ConfigurationDeleted;
					ConfigurationCoordinator.ConfigurationCollectionChanged -= Coordinator_ConfigurationCollectionChanged;
					ConfigurationCoordinator.ConfigurationUpdated -= Coordinator_ConfigurationUpdated;
					ConfigurationCoordinator.ConfigurationPropertiesChanged -= Coordinator_ConfigurationPropertiesChanged;
				}
			}
			finally { base.Dispose(disposing); }
		}

		// Treat this as if it were a rare global variable.
		private static IConfiguresOfflineDevices ConfigurationCoordinator
		{
			// Each access reads the static Instance again; if the components have not been
			// composed yet, Instance is null and this throws NullReferenceException.
			get { return OfflineSetupServiceComponents.Instance.Coordinator; }
		}
		public static IAppliesOfflineDevicesSettings ConfigurationStore
		{
			get { return OfflineSetupServiceComponents.Instance.Store; }
		}
		private static DeviceClassificationsResolver ClassificationsResolver
		{
			get { return OfflineSetupServiceComponents.Instance.ClassificationsResolver; }
		}
		private static DeviceDriverLookup DriverLookup
		{
			get { return OfflineSetupServiceComponents.Instance.DriverLookup; }
		}
		private static SupportedDeviceClassificationsProvider ClassificationsProvider
		{
			get { return OfflineSetupServiceComponents.Instance.ClassificationsProvider; }
		}

		/// <summary>
		/// Callers treat a null result as "not a known classification".
		/// </summary>
		private static DanteDeviceClassification ResolveClassification(string classificationName)
		{
			return ClassificationsResolver.ResolveNameToClassification(classificationName, true);
		}

		/// <summary>
		/// The driver name is passed as the lookup's classificationName with an exact match.
		/// Without a configuration, the first match is returned. With one, the first match whose
		/// classification satisfies that configuration's device contract is returned. In both cases
		/// the result is null when nothing qualifies.
		/// </summary>
		private static DanteDeviceDriver FindDeviceDriver(string driverName, ISpecifiesOfflineDevice configuration = null)
		{
			var devices = DriverLookup.GetDeviceDrivers(classificationName: driverName, exactName: true);
			if(configuration == null)
				return devices.FirstOrDefault();
			return devices.FirstOrDefault(dev => IsValidDriverFor(configuration, dev));
		}
		/// <summary>
		/// If the classification name cannot be resolved, the result falls back to the first driver
		/// with the name, whatever its classification. Otherwise the driver must carry exactly that
		/// classification.
		/// </summary>
		private static DanteDeviceDriver FindDeviceDriverWithClassification(string driverName, string classificationName)
		{
			var devices = DriverLookup.GetDeviceDrivers(classificationName: driverName, exactName: true);
			var deviceClassification = ResolveClassification(classificationName);
			if(deviceClassification == null)
				return devices.FirstOrDefault();
			return devices.FirstOrDefault(dev   => dev.Classification.Equals(deviceClassification));
		}

		private static ISpecifiesOfflineDevice FindAssignedConfiguration(DanteDeviceDriver driver)
		{
			var configuration = ConfigurationCoordinator.GetOfflineDeviceConfiguration(driver);
			return configuration;
		}
		/// <summary>
		/// The callers here pass their own name explicitly; otherwise CallerMemberName fills in the
		/// calling member, and that name prefixes the warning trace.
		/// </summary>
		private static ISpecifiesOfflineDevice FindConfiguration(ushort uid, [CallerMemberName]string callerName = "")
		{
			var configuration = ConfigurationCoordinator.GetOfflineDeviceConfiguration(uid);
			if(configuration == null)
				traceSource.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", callerName, uid);

			return configuration;
		}

		private static bool IsValidDriverFor(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
		{
			return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
		}
		/// <summary>
		/// A null result means no announcement is made: the args are null, or no configuration has
		/// the event's UID.
		/// </summary>
		private static OfflineDevice BuildOfflineDeviceFor(ConfigurationEventArgs args)
		{
			if(args == null)
				return null;

			var configuration = FindConfiguration((ushort)args.ConfigUId, "BuildOfflineDevice");
			if(configuration == null)
				return null;

			return configuration.BuildOfflineDevice();
		}

		int IOfflineSetupService.OfflineSetupServiceVersion()
		{
			return OfflineSetupService.ServiceVersion;
		}

		string[] IOfflineSetupService.GetSupportedDeviceClassifications()
		{
			string[] names = ClassificationsProvider.AllSupportedDeviceClassifications.Select(e => e.Name).ToArray();
			return names;
		}

		OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
		{
			// Builds a new OfflineDevice for every stored configuration on each call; no
			// configurations gives an empty array.
			OfflineDevice[] offlineDevices = ConfigurationCoordinator.AllOfflineDeviceConfigurations.Select(e => e.BuildOfflineDevice()).ToArray();
			return offlineDevices;
		}
		/// <summary>
		/// Returns null, after a warning trace, if the name does not resolve or the coordinator
		/// cannot create the configuration; on success the caller gets a snapshot of the new
		/// configuration.
		/// </summary>
		OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
		{
			var classification = ResolveClassification(classificationName);
			if(classification == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", (object)classificationName);
				return null;
			}
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);

			var configuration = ConfigurationCoordinator.CreateConfiguration(classification);
			if(configuration == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
				return null;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", configuration);
			return configuration.BuildOfflineDevice();
		}
		/// <summary>
		/// The driver is chosen by name and then filtered by classification. If the classification
		/// does not resolve, the first driver with that name is used.
		/// </summary>
		OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string driverName, string classificationName)
		{
			var driver = FindDeviceDriverWithClassification(driverName, classificationName);
			if(driver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", (object)driverName);
				return null;
			}

			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", driver);
			var configuration = ConfigurationCoordinator.AddDanteDevice(driver, null);
			if(configuration == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", (object)driverName);
				return null;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", (object)driverName);
			return configuration.BuildOfflineDevice();
		}

		bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
		{
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", uid);
			bool deleted = ConfigurationCoordinator.DeleteConfiguration(uid);
			if(!deleted)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", uid);
				return false;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", uid);
			return true;
		}
		/// <summary>
		/// Four checks run in order, and the first failure returns false: the configuration exists;
		/// a driver with the name satisfies its contract; that driver is not assigned to any
		/// configuration; and the coordinator accepts the reassignment. A driver already assigned
		/// to configuration 7 (even when 7 is this uid) fails at the third check, and the warning
		/// reports 7.
		/// </summary>
		bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string driverName)
		{
			var configuration = FindConfiguration(uid, "ReassignOfflineDevice");
			if(configuration == null)
				return false;

			var driver = FindDeviceDriver(driverName, configuration);
			if(driver == null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driverName);
				return false;
			}

			var existingConfiguration = FindAssignedConfiguration(driver);
			if(existingConfiguration != null)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", existingConfiguration.Uid);
				return false;
			}

			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", configuration, driver);
			bool reassigned = ConfigurationCoordinator.ReassignConfiguration(uid, driver);
			if(!reassigned)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", configuration.Uid);
				return false;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", configuration.Uid);
			return true;
		}
		bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
		{
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", uid);
			bool deassigned = ConfigurationCoordinator.DeassignConfiguration(uid);
			if(!deassigned)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", uid);
				return false;
			}
			
			traceSource.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", uid);
			return true;
		}
		/// <summary>
		/// Only non-networked configurations with a linked device can be reconfigured. For
		/// inputCount 8 and outputCount 2, the coordinator receives Capabilities(isNetworked:
		/// false, inputCount: 8, outputCount: 2).
		/// </summary>
		bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputCount, uint outputCount)
		{
			var configuration = FindConfiguration(uid, "ConfigureGenericDeviceConfiguration");
			if(configuration == null)
				return false;

			if(configuration.IsNetworked)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", configuration);
				return false;
			}
			if(configuration.LinkedDevice == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", configuration);
				return false;
			}

			var capabilities = new Capabilities(isNetworked: false, inputCount: (int)inputCount, outputCount: (int)outputCount);
			infoTraceSource.TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", configuration, capabilities);
			if(!ConfigurationCoordinator.Reconfigure(uid, capabilities))
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", uid);
				return false;
			}
			traceSource.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", uid, inputCount, outputCount);
			return true;
		}

		/// <summary>
		/// Added, Updated and PropertiesChanged each rebuild the device from the coordinator by
		/// UID. They announce only when that lookup succeeds, and the last two both announce
		/// HandleConfigurationUpdated.
		/// </summary>
		private void Coordinator_ConfigurationAdded(object sender, ConfigurationEventArgs e)
		{
			var offlineDevice = BuildOfflineDeviceFor(e);
			if(offlineDevice != null)
				MakeAnnouncement(x => x.HandleNewConfigurationPrepared(offlineDevice));
		}
		private void Coordinator_ConfigurationDeleted(object sender, ConfigurationEventArgs e)
		{
			// The UID is sent without any lookup, so this announcement does not depend on the
			// configuration still being found.
			MakeAnnouncement(x => x.HandleConfigurationDeleted((ushort)e.ConfigUId));
		}
		private void Coordinator_ConfigurationCollectionChanged(object sender, EventArgs e)
		{
			// Carries no data; clients learn only that the collection changed.
			MakeAnnouncement(x => x.HandleCollectionUpdated());
		}
		private void Coordinator_ConfigurationUpdated(object sender, ConfigurationEventArgs e)
		{
			var offlineDevice = BuildOfflineDeviceFor(e);
			if(offlineDevice != null)
				MakeAnnouncement(x => x.HandleConfigurationUpdated(offlineDevice));
		}
		private void Coordinator_ConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e)
		{
			var offlineDevice = BuildOfflineDeviceFor(e);
			if(offlineDevice != null)
				MakeAnnouncement(x => x.HandleConfigurationUpdated(offlineDevice));
		}

		/// <summary>
		/// Exported through MEF as IDescribesService; the base ServiceDescriptor pairs the
		/// OfflineSetupService implementation with the IOfflineSetupService contract.
		/// </summary>
		[Export(typeof(IDescribesService))]
		class Descriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
		{
			/// <summary>
			/// Importing OfflineSetupServiceComponents makes composition create that shared part
			/// first, and so set its Instance, before the descriptor is built.
			/// </summary>
			[ImportingConstructor]
			Descriptor([Import]OfflineSetupServiceComponents components)
				: base()
			{
			}
		}
	}
}
