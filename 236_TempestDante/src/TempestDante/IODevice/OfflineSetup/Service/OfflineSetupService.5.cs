/*
 * Exposes offline Dante device configuration management as a WCF service: clients call
 * IOfflineSetupService to list, create, assign, reassign, deassign, delete and reconfigure offline
 * device configurations, and each call goes to a shared static configuration manager, with
 * warnings traced on failure. A nested descriptor, exported through MEF, receives that manager by
 * constructor injection and stores it in the static field, so the descriptor must be constructed
 * before any service instance. Each service instance subscribes to five manager events in its
 * constructor and removes them in Dispose. The handlers rebuild an OfflineDevice where the event
 * names a configuration, then pass a callback action to MakeAnnouncement.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service {
    /// <summary>
    /// Single instance mode with Multiple concurrency means one object serves all clients and its
    /// members can run on several threads at once, while the manager and trace sources are static.
    /// MaxItemsInObjectGraph is raised to its limit so large OfflineDevice arrays can be
    /// serialized.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any, MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>,
        IOfflineSetupService {
        #region Service Descriptor Class

        /// <summary>
        /// Exported as IDescribesService so composition can discover the service and construct its
        /// descriptor.
        /// </summary>
        [Export(typeof(IDescribesService))]
        class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService> {
            /// <summary>
            /// Composition calls this constructor and supplies the offline device configuration
            /// manager.
            /// </summary>
            [ImportingConstructor]
            // ReSharper disable once UnusedMember.Local
            OfflineSetupServiceDescriptor(IConfiguresOfflineDevices manager) {
                // The manager goes into the outer class's static field, which the service
                // constructor reads at once. A service created before this assignment fails with a
                // NullReferenceException, and a later descriptor overwrites the value.
                configurationManager = manager;
            }
        } // OfflineSetupServiceDescriptor

        #endregion
        //Fields
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(serviceName);
        /// <summary>
        /// infoTrace logs at Information level before an action runs, while trace records outcomes
        /// and warnings.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource(serviceName + "(info)", SourceLevels.Information);
        /// <summary>
        /// Shared by every service instance and by the static helpers below; set only by the
        /// descriptor constructor.
        /// </summary>
        private static IConfiguresOfflineDevices configurationManager;
        //Constants
        public const int activeVersion = 1;
        /// <summary>
        /// Used both as the trace source name and as the service name handed to the base class.
        /// </summary>
        private const string serviceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        //Constructor
        public OfflineSetupService()
            : base(serviceName, trace) {
            // Each construction adds one handler set to the shared manager, and Dispose must
            // remove exactly this set, or the manager keeps a reference to this instance.
            configurationManager.ConfigurationAdded += HandleConfigurationAdded;
            configurationManager.ConfigurationDeleted += HandleConfigurationDeleted;
            configurationManager.ConfigurationCollectionChanged += HandleConfigurationCollectionChanged;
            configurationManager.ConfigurationUpdated += HandleConfigurationUpdated;
            configurationManager.ConfigurationPropertiesChanged += HandleConfigurationPropertiesChanged;
        } // Constructor

        //Methods
        protected override void Dispose(bool disposing) {
            // The try/finally makes base.Dispose run even if removing a handler throws.
            try {
                // Handlers are removed only on an explicit dispose (disposing true), not on the
                // finalizer path.
                if (disposing) {
                    configurationManager.ConfigurationAdded -= HandleConfigurationAdded;
                    configurationManager.ConfigurationDeleted -= HandleConfigurationDeleted;
                    configurationManager.ConfigurationCollectionChanged -= HandleConfigurationCollectionChanged;
                    configurationManager.ConfigurationUpdated -= HandleConfigurationUpdated;
                    configurationManager.ConfigurationPropertiesChanged -= HandleConfigurationPropertiesChanged;
                } // if
            } // try
            finally {
                base.Dispose(disposing);
            } // try-finally
        } // Dispose()

        /// <summary>
        /// Builds the device before announcing. If the args are null or the configuration is no
        /// longer found, nothing is announced.
        /// </summary>
        private void HandleConfigurationAdded(object sender, ConfigurationEventArgs e) {
            OfflineDevice device = BuildOfflineDevice(e);
            if(device == null)
                return;
            MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(device));
        }

        private void HandleConfigurationDeleted(object sender, ConfigurationEventArgs e) {
            MakeAnnouncement(callback => {
                // Only the UID is sent, with no BuildOfflineDevice lookup. The int-to-ushort cast
                // keeps only the low 16 bits, so 65536 would arrive as 0.
                callback.HandleConfigurationDeleted((ushort) e.ConfigUId);
            });
        }

        private void HandleConfigurationCollectionChanged(object sender, EventArgs e) {
            // Carries no device data. The callback receives only the notification itself.
            MakeAnnouncement(callback => callback.HandleCollectionUpdated());
        }

        private void HandleConfigurationUpdated(object sender, ConfigurationEventArgs e) {
            OfflineDevice device = BuildOfflineDevice(e);
            if(device == null)
                return;
            MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
        }

        /// <summary>
        /// A property change uses the same HandleConfigurationUpdated callback as a full update, so
        /// clients get a rebuilt device either way and cannot tell the two events apart.
        /// </summary>
        private void HandleConfigurationPropertiesChanged(object sender, ConfigurationEventArgs e) {
            OfflineDevice device = BuildOfflineDevice(e);
            if(device == null)
                return;
            MakeAnnouncement(callback => callback.HandleConfigurationUpdated(device));
        }

        /// <summary>
        /// Callers treat a null result as an unknown classification name.
        /// </summary>
        private static DanteDeviceClassification ResolveClassification(string classificationName) {
            return DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);
        }

        /// <summary>
        /// Without a configuration, this returns the first driver found for the name. With one, it
        /// returns the first driver the configuration's contract accepts. For example, if two
        /// drivers share a name and only the second passes the contract, the second is returned. It
        /// returns null if none qualify.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriver(string deviceName, ISpecifiesOfflineDevice configuration = null) {
            var match = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true)
                .FirstOrDefault(driver => configuration == null || DeviceIsContractuallyValid(configuration, driver));
            return match;
        }

        /// <summary>
        /// If the classification name does not resolve, this falls back to the first driver with
        /// the name, whatever its classification. Otherwise only a driver whose Classification
        /// equals the resolved one is returned.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriverByClassification(string deviceName, string classificationName) {
            var potentialMatches = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
            var classification = ResolveClassification(classificationName);
            var device = classification == null
                            ? potentialMatches.FirstOrDefault()
                            : potentialMatches.FirstOrDefault(driver => driver.Classification.Equals(classification));
            return device;
        }

        /// <summary>
        /// A null result means the driver is not yet assigned to any configuration.
        /// ReassignOfflineDevice relies on this.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfigurationForDevice(DanteDeviceDriver device) {
            return configurationManager.GetOfflineDeviceConfiguration(device);
        }

        /// <summary>
        /// CallerMemberName fills callerName with the calling member's name for the warning. The
        /// explicit interface implementations pass their name as a literal instead.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfiguration(ushort configUId, [CallerMemberName] string callerName = "") {
            var configuration = configurationManager.GetOfflineDeviceConfiguration(configUId);
            if (configuration == null)
                trace.TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", callerName, configUId);
            return configuration;
        }

        /// <summary>
        /// The rule comes from the contract on the configuration's device link, not from the
        /// driver.
        /// </summary>
        private static bool DeviceIsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver) {
            return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Returns null for null args or an unknown UID, so the event handlers can skip the
        /// announcement.
        /// </summary>
        private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs e) {
            if (e == null)
                return null;
            var configuration = GetConfiguration((ushort) e.ConfigUId);
            if (configuration == null)
                return null;
            return configuration.BuildOfflineDevice();
        }

        #region Implementation of IOfflineSetupService

        /// <summary>
        /// Returns the constant activeVersion, so clients can check which service version they are
        /// talking to.
        /// </summary>
        int IOfflineSetupService.OfflineSetupServiceVersion() {
            return activeVersion;
        }

        /// <summary>
        /// Only the Name of each supported classification crosses the service boundary.
        /// </summary>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications() {
            return Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications
                .Select(classification => classification.Name).ToArray();
        }

        OfflineDevice[] IOfflineSetupService.GetOfflineDevices() {
            // Builds a fresh OfflineDevice for each configuration on every call. It returns an
            // empty array when no configurations exist.
            var devices = configurationManager.AllOfflineDeviceConfigurations.Select(configuration => configuration.BuildOfflineDevice()).ToArray();
            return devices;
        }

        /// <summary>
        /// Returns null when the classification name does not resolve or the manager cannot create
        /// a configuration. Otherwise it returns the device built from the new configuration.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName) {
            var classification = ResolveClassification(classificationName);
            if (classification == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
                return null;
            }
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);
            var configration = configurationManager.CreateConfiguration(classification);
            if (configration == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
                return null;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", configration);
            return configration.BuildOfflineDevice();
        }

        /// <summary>
        /// Unlike CreateUnassignedOfflineDevice, an unresolvable classification here does not fail.
        /// FindDeviceDriverByClassification falls back to the first driver with the name.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceName, string classificationName) {
            var device = FindDeviceDriverByClassification(deviceName, classificationName);
            if (device == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return null;
            }
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", device);
            var configuration = configurationManager.AddDanteDevice(device);
            if (configuration == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceName);
                return null;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);
            return configuration.BuildOfflineDevice();
        }

        /// <summary>
        /// The manager's boolean is returned unchanged. False means no configuration was deleted
        /// for that UID.
        /// </summary>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort configUId) {
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", configUId);
            if (!configurationManager.DeleteConfiguration(configUId)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", configUId);
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", configUId);
            return true;
        }

        /// <summary>
        /// Checks run in order: the configuration exists, a driver with the name passes that
        /// configuration's contract, and the driver is not already assigned. Only then is the
        /// manager asked to reassign. The first check that fails returns false after tracing why.
        /// </summary>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort configUId, string deviceName) {
            var configuration = GetConfiguration(configUId, "ReassignOfflineDevice");
            if (configuration == null) {
                return false;
            }
            var device = FindDeviceDriver(deviceName, configuration);
            if (device == null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return false;
            }
            var deviceConfiguration = GetConfigurationForDevice(device);
            // The check includes the target configuration itself, so reassigning a configuration
            // to the driver it already holds fails here.
            if (deviceConfiguration != null) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", deviceConfiguration.Uid);
                return false;
            }
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", configuration, device);
            if (!configurationManager.ReassignConfiguration(configUId, device)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", configuration.Uid);
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", configuration.Uid);
            return true;
        }

        bool IOfflineSetupService.DeassignOfflineDevice(ushort configUId) {
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", configUId);
            if (!configurationManager.DeassignConfiguration(configUId)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", configUId);
                return false;
            }
            trace.TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", configUId);
            return true;
        }

        /// <summary>
        /// Only a configuration that is not networked and still has a LinkedDevice can get new
        /// input and output counts.
        /// </summary>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort configUId, uint inputCount, uint outputCount) {
            var configuration = GetConfiguration(configUId, "ConfigureGenericDeviceConfiguration");
            if (configuration == null) {
                return false;
            }
            if (configuration.IsNetworked) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", configuration);
                return false;
            }
            if (configuration.LinkedDevice == null) {
                trace.TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", configuration);
                return false;
            }
            // The unsigned counts are converted to int for Capabilities. For example, 8 inputs and
            // 2 outputs become new Capabilities(false, 8, 2).
            Capabilities capabilities = new Capabilities(false, (int)inputCount, (int)outputCount);
            infoTrace.TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", configuration, capabilities);
            if (!configurationManager.Reconfigure(configUId, capabilities)) {
                trace.TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure device at configuration {0}.", configUId);
                return false;
            }
            // The log shows the original unsigned counts, not the converted Capabilities values.
            trace.TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", configUId, inputCount, outputCount);
            return true;
        }

        #endregion
    } // OfflineSetupService
} // namespace
