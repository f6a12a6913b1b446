/*
 * Exposes offline Dante device configurations to remote clients as a single-instance WCF service:
 * clients can list, create, delete, reassign, deassign and resize them, and changes are pushed
 * back to subscribed callbacks. Each operation is handed to one static configurator object. The
 * nested MEF descriptor's importing constructor stores that configurator in the static field. The
 * service constructor subscribes to the configurator's events, so the descriptor must be built
 * before any service instance. Operations resolve driver and classification names first, log each
 * step to two trace sources, and report the failures they check for by returning null or false.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using NetworkTypes.IODevice;
using NetworkUtils;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using TempestDante.IODevice.OfflineSetup.Implementation;
using TempestDante.IODevice.OfflineSetup.Remote;
using UtilsLib;
using ConfigurationEventArgs = TempestDante.IODevice.OfflineSetup.Implementation.ConfigurationEventArgs;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// One object serves every client, and Multiple concurrency lets calls run in parallel, so
    /// remote methods and event handlers can reach the shared configurator from several threads at
    /// once.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive
    {
        /// <summary>
        /// Static because it is assigned by the MEF descriptor, not per instance; it stays null
        /// until the descriptor is constructed, and the service constructor would then throw a
        /// NullReferenceException on its first subscription.
        /// </summary>
        private static IConfiguresOfflineDevices offlineDeviceConfigurator;

        /// <summary>
        /// Returned unchanged by OfflineSetupServiceVersion.
        /// </summary>
        public const int ServiceVersion = 1;

        private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService");

        /// <summary>
        /// Fixed at Information level and used for the "about to do" messages before each change,
        /// while Trace carries warnings, errors and outcome messages.
        /// </summary>
        private static readonly SeverityTraceSource InfoTrace = new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService(info)", SourceLevels.Information);

        /// <summary>
        /// Every subscription here must be matched by a removal in Dispose; otherwise the
        /// configurator keeps this instance reachable and its handlers keep announcing to clients.
        /// </summary>
        public OfflineSetupService() : base(ServiceName, Trace)
        {
            offlineDeviceConfigurator.ConfigurationAdded += OnConfigurationAdded;
            offlineDeviceConfigurator.ConfigurationDeleted += OnConfigurationDeleted;
            offlineDeviceConfigurator.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
            offlineDeviceConfigurator.ConfigurationUpdated += OnConfigurationUpdated;
            offlineDeviceConfigurator.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
        }

        /// <summary>
        /// Handlers are detached only on an explicit dispose, and the finally block makes sure base
        /// disposal runs even if a removal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    offlineDeviceConfigurator.ConfigurationAdded -= OnConfigurationAdded;
                    offlineDeviceConfigurator.ConfigurationDeleted -= OnConfigurationDeleted;
                    offlineDeviceConfigurator.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
                    offlineDeviceConfigurator.ConfigurationUpdated -= OnConfigurationUpdated;
                    offlineDeviceConfigurator.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static DanteDeviceClassification ResolveClassification(string classificationName)
        {
            return DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);
        }

        /// <summary>
        /// Returns the first driver with the given name, or, when a configuration is given, the
        /// first whose contract the configuration accepts; an empty lookup result yields null.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriver(string driverName, ISpecifiesOfflineDevice configuration = null)
        {
            DanteDeviceDriver[] drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(driverName, true);
            if (configuration == null)
            {
                return drivers.FirstOrDefault();
            }
            return drivers.FirstOrDefault(driver => IsContractuallyValid(configuration, driver));
        }

        /// <summary>
        /// Narrows the name lookup by classification, but falls back to the first named driver when
        /// the classification name does not resolve. For example, with two drivers sharing a name,
        /// a resolvable classification matching the second returns the second, and an unresolvable
        /// name returns the first.
        /// </summary>
        private static DanteDeviceDriver ResolveDeviceDriver(string driverName, string classificationName)
        {
            DanteDeviceDriver[] drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(driverName, true);
            DanteDeviceClassification classification = ResolveClassification(classificationName);
            if (classification == null)
            {
                return drivers.FirstOrDefault();
            }
            return drivers.FirstOrDefault(driver => driver.Classification.Equals(classification));
        }

        private static ISpecifiesOfflineDevice GetConfigurationForDevice(DanteDeviceDriver driver)
        {
            return offlineDeviceConfigurator.GetOfflineDeviceConfiguration(driver);
        }

        /// <summary>
        /// The CallerMemberName default supplies the calling method's name when none is passed, so
        /// the warning says which operation missed; ToOfflineDevice passes a fixed name instead.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfiguration(ushort configUid, [CallerMemberName] string caller = "")
        {
            ISpecifiesOfflineDevice configuration = offlineDeviceConfigurator.GetOfflineDeviceConfiguration(configUid);
            if (configuration == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", caller, configUid);
            }
            return configuration;
        }

        private static bool IsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
        {
            return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Turns a configurator event into the client-facing device by looking the configuration up
        /// again by UID, returning null for a null event or when no configuration has that UID.
        /// </summary>
        private static OfflineDevice ToOfflineDevice(ConfigurationEventArgs e)
        {
            if (e == null)
            {
                return null;
            }
            ISpecifiesOfflineDevice configuration = GetConfiguration((ushort)e.ConfigUId, "BuildOfflineDevice");
            if (configuration == null)
            {
                return null;
            }
            return configuration.BuildOfflineDevice();
        }

        int IOfflineSetupService.OfflineSetupServiceVersion()
        {
            return ServiceVersion;
        }

        string[] IOfflineSetupService.GetSupportedDeviceClassifications()
        {
            return Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications
                .Select(classification => classification.Name)
                .ToArray();
        }

        /// <summary>
        /// Builds a fresh OfflineDevice for each stored configuration; with no configurations the
        /// result is an empty array.
        /// </summary>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
        {
            return offlineDeviceConfigurator.AllOfflineDeviceConfigurations
                .Select(configuration => configuration.BuildOfflineDevice())
                .ToArray();
        }

        /// <summary>
        /// Creates a configuration bound only to a classification, with no driver; returns null if
        /// the name does not resolve or the configurator creates nothing.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
        {
            DanteDeviceClassification classification = ResolveClassification(classificationName);
            if (classification == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
                return null;
            }
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);
            ISpecifiesOfflineDevice configuration = offlineDeviceConfigurator.CreateConfiguration(classification);
            if (configuration == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
                return null;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", configuration);
            return configuration.BuildOfflineDevice();
        }

        /// <summary>
        /// The driver is chosen by ResolveDeviceDriver, so an unresolvable classification still
        /// yields the first driver with that name.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string driverName, string classificationName)
        {
            DanteDeviceDriver driver = ResolveDeviceDriver(driverName, classificationName);
            if (driver == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driverName);
                return null;
            }
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", driver);
            ISpecifiesOfflineDevice configuration = offlineDeviceConfigurator.AddDanteDevice(driver, null);
            if (configuration == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", driverName);
                return null;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", driverName);
            return configuration.BuildOfflineDevice();
        }

        /// <summary>
        /// The result reflects only the configurator's own report of whether something was deleted.
        /// </summary>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort configUid)
        {
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", configUid);
            if (!offlineDeviceConfigurator.DeleteConfiguration(configUid))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", configUid);
                return false;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", configUid);
            return true;
        }

        /// <summary>
        /// Checks run in order: the configuration exists, a named driver exists whose contract this
        /// configuration accepts, and that driver is not already assigned. The last check also
        /// fails when the driver is already assigned to this same configuration, since any existing
        /// assignment rejects the call.
        /// </summary>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort configUid, string driverName)
        {
            ISpecifiesOfflineDevice configuration = GetConfiguration(configUid, "ReassignOfflineDevice");
            if (configuration == null)
            {
                return false;
            }
            DanteDeviceDriver driver = FindDeviceDriver(driverName, configuration);
            if (driver == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", driverName);
                return false;
            }
            ISpecifiesOfflineDevice existing = GetConfigurationForDevice(driver);
            if (existing != null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", existing.Uid);
                return false;
            }
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", configuration, driver);
            if (!offlineDeviceConfigurator.ReassignConfiguration(configUid, driver))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", configuration.Uid);
                return false;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", configuration.Uid);
            return true;
        }

        /// <summary>
        /// Success or failure comes entirely from the configurator's DeassignConfiguration result.
        /// </summary>
        bool IOfflineSetupService.DeassignOfflineDevice(ushort configUid)
        {
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", configUid);
            if (!offlineDeviceConfigurator.DeassignConfiguration(configUid))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", configUid);
                return false;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", configUid);
            return true;
        }

        /// <summary>
        /// Only non-networked configurations with a linked device can be resized. The uint counts
        /// are cast to int, so in the default unchecked context a value above int.MaxValue becomes
        /// negative before it reaches Capabilities.
        /// </summary>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort configUid, uint inputCount, uint outputCount)
        {
            ISpecifiesOfflineDevice configuration = GetConfiguration(configUid, "ConfigureGenericDeviceConfiguration");
            if (configuration == null)
            {
                return false;
            }
            if (configuration.IsNetworked)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", configuration);
                return false;
            }
            if (configuration.LinkedDevice == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", configuration);
                return false;
            }
            // The counts logged as success below are the original uint arguments, not the cast
            // values.
            Capabilities capabilities = new Capabilities(false, (int)inputCount, (int)outputCount);
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", configuration, capabilities);
            if (!offlineDeviceConfigurator.Reconfigure(configUid, capabilities))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", configUid);
                return false;
            }
            Trace.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", configUid, inputCount, outputCount);
            return true;
        }

        /// <summary>
        /// Each handler forwards a configurator event to subscribed clients through the base
        /// class's MakeAnnouncement; added and updated events are dropped silently when no device
        /// can be built for the UID.
        /// </summary>
        private void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            OfflineDevice device = ToOfflineDevice(e);
            if (device != null)
            {
                MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(device));
            }
        }

        /// <summary>
        /// Sends only the UID and does no lookup, so the announcement goes out even when no
        /// configuration with that UID remains.
        /// </summary>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleConfigurationDeleted((ushort)e.ConfigUId));
        }

        /// <summary>
        /// Carries no detail; clients are only told the collection changed and must fetch it again,
        /// for example through GetOfflineDevices.
        /// </summary>
        private void OnConfigurationCollectionChanged(object sender, EventArgs e)
        {
            MakeAnnouncement(callback => callback.HandleCollectionUpdated());
        }

        private void OnConfigurationUpdated(object sender, ConfigurationEventArgs e)
        {
            OfflineDevice device = ToOfflineDevice(e);
            if (device != null)
            {
                MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
            }
        }

        /// <summary>
        /// Property changes use the same HandleConfigurationUpdated callback as full updates, so
        /// clients receive both in the same form.
        /// </summary>
        private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e)
        {
            OfflineDevice device = ToOfflineDevice(e);
            if (device != null)
            {
                MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
            }
        }

        /// <summary>
        /// Exported to MEF as a service description. Its importing constructor receives the
        /// configurator and writes it into the outer class's static field, which is what makes
        /// constructing OfflineSetupService possible.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
        {
            [ImportingConstructor]
            private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices configurator)
            {
                OfflineSetupService.offlineDeviceConfigurator = configurator;
            }
        }
    }
}
