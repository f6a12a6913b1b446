/*
 * Exposes offline device configuration operations to remote clients and relays the configuration
 * manager's change events to connected callback clients. The configuration manager lives in a
 * static field that the exported descriptor fills from its importing constructor, so the
 * descriptor must be constructed before any service instance, or the constructor's event
 * subscriptions would dereference null. Each instance subscribes to five manager events on
 * construction and removes them in Dispose. Requests resolve classification or device names to
 * drivers, hand the work to the manager and log the outcome, returning null or false on failure.
 * Manager events are turned into OfflineDevice snapshots and broadcast through MakeAnnouncement.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    ///     This class implements IOfflineSetupService and is hosted as a service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        AddressFilterMode = AddressFilterMode.Any,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService, IKeepAlive
    {
        #region // Sub Class //
        /// <summary>
        /// Exported as IDescribesService so a composition container can discover it; the importing
        /// constructor's only work is to publish the imported manager into the service's static
        /// field.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
        {
            // ReSharper disable once UnusedMember.Local
            [ImportingConstructor]
            private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices configurationManager)
            {
                // Every service instance reads this one static field, so a later construction
                // replaces the manager for all instances.
                OfflineSetupService.configurationManager = configurationManager;
            }
        }
        #endregion

        #region // Fields //
        /// <summary>
        /// Shared by all instances and null until the descriptor has been constructed.
        /// </summary>
        private static IConfiguresOfflineDevices configurationManager;

        /// <summary>
        /// Reported to clients through the interface's version call.
        /// </summary>
        public const int OfflineSetupServiceVersion = 1;

        /// <summary>
        /// Names both trace sources; the action log adds the "(info)" suffix.
        /// </summary>
        private const string ServicingLogId = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";
        #endregion

        #region // Construction //
        /// <summary>
        /// Log is declared further down, but static initializers run before any instance is
        /// constructed, so it is already set when passed to the base. From here on, manager events
        /// reach this instance until Dispose.
        /// </summary>
        public OfflineSetupService()
            :base(ServicingLogId, (TraceSource)Log)    // Sets up TraceSource.
        {
            configurationManager.ConfigurationAdded += OnConfigurationAdded;
            configurationManager.ConfigurationDeleted += OnConfigurationDeleted;
            configurationManager.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
            configurationManager.ConfigurationUpdated += OnConfigurationUpdated;
            configurationManager.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
        }
        #endregion

        #region // Overrides //
        /// <summary>
        /// Only disposing calls unsubscribe, because the static manager would otherwise keep
        /// holding and invoking this instance's handlers. The finally makes base disposal run even
        /// if an unsubscribe throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    configurationManager.ConfigurationAdded -= OnConfigurationAdded;
                    configurationManager.ConfigurationDeleted -= OnConfigurationDeleted;
                    configurationManager.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
                    configurationManager.ConfigurationUpdated -= OnConfigurationUpdated;
                    configurationManager.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region // Tracing //
        // Trace settings for this class.
        private static readonly SeverityTraceSource Log = new SeverityTraceSource(ServicingLogId);

        // Trace settings for actions.
        private static readonly SeverityTraceSource ActionLog = new SeverityTraceSource(ServicingLogId + "(info)", SourceLevels.Information);
        #endregion

        #region // Utils //
        /// <summary>
        /// Callers treat a null result as an unknown classification name.
        /// </summary>
        private static DanteDeviceClassification ResolveClassification(String name) { return DeviceClassificationsResolver.ResolveNameToClassification(name, true); }

        /// <summary>
        /// With no configuration, returns the first driver found for the name. With one, returns
        /// the first driver that the configuration's device-link contract accepts. Returns null
        /// when nothing matches.
        /// </summary>
        private static DanteDeviceDriver ResolveDeviceDriver(String deviceName, ISpecifiesOfflineDevice configuration = null)
        {
            var drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
            return configuration == null ? drivers.FirstOrDefault() : drivers.FirstOrDefault(driver => IsDriverValidFor(configuration, driver));
        }

        /// <summary>
        /// Narrows the drivers found for the name by classification. For example, if the name
        /// yields two drivers of different classifications, the one equal to the resolved
        /// classification wins.
        /// </summary>
        private static DanteDeviceDriver ResolveDeviceDriver(String deviceName, string classificationName)
        {
            var drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
            var classification = ResolveClassification(classificationName);

            // Takes the first driver when no classification is resolved.
            return classification == null ? drivers.FirstOrDefault() : drivers.FirstOrDefault(driver => driver.Classification.Equals(classification));
        }

        /// <summary>
        /// A non-null result means the driver is already assigned to some configuration; the
        /// reassign path relies on this to refuse occupied drivers.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfigurationForDriver(DanteDeviceDriver driver) { return configurationManager.GetOfflineDeviceConfiguration(driver); }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, but the callers here pass
        /// it explicitly. A missing uid is logged as a warning and null is returned.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfiguration(ushort uid, [CallerMemberName] String caller = "")
        {
            ISpecifiesOfflineDevice ret = configurationManager.GetOfflineDeviceConfiguration(uid);

            if (ret == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "{0}: configuration {1} not found.", caller, uid);
            }

            return ret;
        }

        /// <summary>
        /// Validity is decided entirely by the contract of the configuration's device link.
        /// </summary>
        private static bool IsDriverValidFor(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
        {
            return configuration.DeviceLink
                            .Contract.DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Returns null for null args or an unknown uid, and the event handlers then skip their
        /// announcement.
        /// </summary>
        private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs args)
        {
            if (args == null) return null;

            var deviceConfiguration = GetConfiguration((ushort)args.ConfigUId, "BuildOfflineDevice");
            return deviceConfiguration == null ? null : deviceConfiguration.BuildOfflineDevice();
        }
        #endregion

        #region // IOfflineSetupService //
        /// <summary>
        /// Returns the constant version.
        /// </summary>
        int IOfflineSetupService.OfflineSetupServiceVersion() { return OfflineSetupServiceVersion; }

        /// <summary>
        /// Returns only the names, one per supported classification.
        /// </summary>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications()
        {
            return Singleton<SupportedDeviceClassificationsProvider>.Instance
                                                         .AllSupportedDeviceClassifications
                                                         .Select(classification => classification.Name)
                                                         .ToArray();
        }

        /// <summary>
        /// Builds a fresh OfflineDevice for each configuration on every call and returns an empty
        /// array when there are none.
        /// </summary>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
        {
            return configurationManager.AllOfflineDeviceConfigurations
                           .Select(configuration => configuration.BuildOfflineDevice())
                           .ToArray();
        }

        // NULL is used to indicate an error condition to the requesting client.
        private OfflineDevice CreateUnassignedOfflineDevice(string classificationName, Capabilities capabilities)
        {
            // Catch unknown device name errors.
            DanteDeviceClassification classification = ResolveClassification(classificationName);
            // An unresolved name returns null before the manager is touched, so no configuration
            // is created.
            if (classification == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
                return null;
            }

            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Creating new offline Dante device configuration with classification {0}.", classification);
            // Capabilities are null for a named classification; only the generic path supplies
            // input and output counts.
            ISpecifiesOfflineDevice configuration = configurationManager.CreateConfiguration(classification, capabilities);
            if (configuration == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
                return null;
            }

            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", configuration);
            return configuration.BuildOfflineDevice();
        }

        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName) { return CreateUnassignedOfflineDevice(classificationName, null); }

        OfflineDevice IOfflineSetupService.CreateUnassignedGenericOfflineDevice(int inputs, int outputs)
        {
            // Uses the "Generic" classification with the caller's counts, passed through
            // unchanged, including negative values.
            return CreateUnassignedOfflineDevice("Generic", new Capabilities(false, inputs, outputs));
        }

        // NULL is used to indicate an error condition to the requesting client.
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceName, string classificationName)
        {
            // The classification name filters which driver is chosen when a device name maps to
            // several.
            DanteDeviceDriver device = ResolveDeviceDriver(deviceName, classificationName);
            if (device == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return null;
            }

            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", device);
            // A null result from the manager is reported to the client as null.
            ISpecifiesOfflineDevice configuration = configurationManager.AddDanteDevice(device, null);
            if (configuration == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceName);
                return null;
            }

            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);
            return configuration.BuildOfflineDevice();
        }

        // Returns TRUE for succees flag.
        bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
        {
            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", uid);

            // False means no configuration with this uid was deleted.
            if (configurationManager.DeleteConfiguration(uid) == false)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", uid);
                return false;
            }

            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", uid);
            return true;
        }

        /// <summary>
        /// Steps run in order: the configuration must exist, a driver must satisfy its contract,
        /// and that driver must not already belong to any configuration; only then is the manager
        /// asked to reassign. For example, if the driver is held by uid 7, reassigning uid 3 fails
        /// and logs 7. A driver already on uid 3 itself also fails.
        /// </summary>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string deviceName)
        {
            // Make sure they other the destination is not already occupied.
            ISpecifiesOfflineDevice oldConfig = GetConfiguration(uid, "ReassignOfflineDevice");
            if (oldConfig == null)
                return false;

            DanteDeviceDriver device = ResolveDeviceDriver(deviceName, oldConfig);
            if (device == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return false;
            }

            ISpecifiesOfflineDevice newConfig = GetConfigurationForDriver(device);
            if (newConfig != null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed due to an existing assignment of specified device to offline device configuration at {0}.", newConfig.Uid);
                return false;
            }

            // Reassign.
            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Reassigning [{0}] with {1}.", oldConfig, device);
            if (configurationManager.ReassignConfiguration(uid, device) == false)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to reassign offline device configuration {0}.", oldConfig.Uid);
                return false;
            }

            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Reassigned offline device configuration {0}.", oldConfig.Uid);
            return true;
        }

        bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
        {
            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Deassigning offline Dante device configuration with UID {0}.", uid);

            // The manager's false result is passed straight back as failure.
            if (configurationManager.DeassignConfiguration(uid) == false)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to deassign at UID {0}.", uid);
                return false;
            }

            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Unmade assignment at {0}.", uid);
            return true;
        }

        /// <summary>
        /// Reconfiguration needs an existing configuration that is not networked and has a linked
        /// device. Any failed check returns false before the manager is called.
        /// </summary>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort uid, uint inputs, uint outputs)
        {
            ISpecifiesOfflineDevice config = GetConfiguration(uid, "ConfigureGenericDeviceConfiguration");
            if (config == null)
                return false;

            if (config.IsNetworked)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", config);
                return false;
            }
            if (config.LinkedDevice == null)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Error, 0, "No device to reconfigure at {0}.", config);
                return false;
            }

            // Converting uint to int in an unchecked context wraps large counts; for example,
            // 4294967295 becomes -1.
            var capabilities = new Capabilities(false, (int)inputs, (int)outputs);

            ((TraceSource)ActionLog).TraceEvent(TraceEventType.Information, 0, "Reconfiguring [{0}] with {1}.", config, capabilities);
            // A false result from the manager is passed back to the client as a failure.
            if (configurationManager.Reconfigure(uid, capabilities) == false)
            {
                ((TraceSource)Log).TraceEvent(TraceEventType.Warning, 0, "Failed to reconfigure generic device at configuration {0}.", uid);
                return false;
            }
            ((TraceSource)Log).TraceEvent(TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", uid, inputs, outputs);
            return true;
        }
        #endregion

        #region // Event handlers //
        /// <summary>
        /// Runs on whatever thread raises the manager event; the announcement is skipped when the
        /// configuration can no longer be found.
        /// </summary>
        private void OnConfigurationAdded(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice parentNode = BuildOfflineDevice(args);
            if (parentNode != null) MakeAnnouncement(announcer => announcer.HandleNewConfigurationPrepared(parentNode));
        }

        /// <summary>
        /// Sends only the uid with no configuration lookup, so the announcement goes out even if
        /// nothing can be built.
        /// </summary>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs args) { MakeAnnouncement(announcer => announcer.HandleConfigurationDeleted((ushort)args.ConfigUId)); }

        /// <summary>
        /// A collection change carries no data, so clients only get the bare notification.
        /// </summary>
        private void OnConfigurationCollectionChanged(object sender, EventArgs args) { MakeAnnouncement(announcer => announcer.HandleCollectionUpdated()); }

        private void OnConfigurationUpdated(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice stubResult = BuildOfflineDevice(args);
            if (stubResult != null) MakeAnnouncement(announcer => announcer.HandleConfigurationUpdated(stubResult));
        }

        /// <summary>
        /// Properties changes are announced through the same HandleConfigurationUpdated call as
        /// full updates, so clients receive the two the same way.
        /// </summary>
        private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice deviceExample = BuildOfflineDevice(args);
            if (deviceExample != null) MakeAnnouncement(announcer => announcer.HandleConfigurationUpdated(deviceExample));
        }
        #endregion
    }
}
