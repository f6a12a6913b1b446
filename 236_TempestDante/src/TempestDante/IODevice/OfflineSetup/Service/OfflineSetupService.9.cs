using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using Classification = PRIRORA.NetworkTypes.IODevice.Classification;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// Offline Dante device setup service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
                     ConcurrencyMode = ConcurrencyMode.Multiple,
                     AddressFilterMode = AddressFilterMode.Any,
                     MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class OfflineSetupService : ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService
    {
        #region Constants

        /// <summary>
        /// The <see cref="IOfflineSetupService"/> interface version.
        /// </summary>
        public const int InterfaceVersion = 1;

        /// <summary>
        /// The service name.
        /// </summary>
        private const string serviceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        #endregion



        #region Private events

        /// <summary>
        /// General trace events.
        /// </summary>
        private static readonly SeverityTraceSource trace
                                = new SeverityTraceSource(serviceName);

        /// <summary>
        /// Information trace events.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace
                                = new SeverityTraceSource($"{serviceName}(info)", System.Diagnostics.SourceLevels.Information);

        #endregion



        #region Constructor, Cleanup, Properties

        /// <summary>
        /// Initializes a new <see cref="OfflineSetupService"/> instance.
        /// </summary>
        public OfflineSetupService()
                : base (serviceName, trace)
        {
            // Add listeners for offline setup events.
            ConfigurationManager.ConfigurationAdded            += OnConfigurationAdded;
            // These subscriptions are on the shared host's manager, which outlives this service,
            // so they must be removed in Dispose or the manager keeps this instance alive and
            // announcements keep firing.
            ConfigurationManager.ConfigurationDeleted          += OnConfigurationDeleted;
            ConfigurationManager.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
            ConfigurationManager.ConfigurationUpdated          += OnConfigurationUpdated;
            ConfigurationManager.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
        }

        /// <summary>
        /// Release resources and maybe detach event handlers.
        /// </summary>
        /// <param name="disposing">
        /// <see cref="true"/> if called from an <see cref="IDisposable.Dispose()"/> implementation,
        /// otherwise <see cref="false"/> from a finaliser.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The finally ensures the base class releases its callback state even if unsubscribing
            // throws.
            try
            {
                // Handlers are only detached on the disposing path; a finaliser must not touch
                // other managed objects such as the manager.
                if (disposing)
                {
                    // Remove listeners for offline setup events.
                    ConfigurationManager.ConfigurationAdded            -= OnConfigurationAdded;
                    ConfigurationManager.ConfigurationDeleted          -= OnConfigurationDeleted;
                    ConfigurationManager.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
                    ConfigurationManager.ConfigurationUpdated          -= OnConfigurationUpdated;
                    ConfigurationManager.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Gets the host's offline device configuration settings manager.
        /// </summary>
        public static IAppliesOfflineDevicesSettings SettingsManager => OfflineSetupServiceHost.Instance.SettingsManager;

        /// <summary>
        /// Gets the host's offline device configuration manager.
        /// </summary>
        private static IConfiguresOfflineDevices ConfigurationManager => OfflineSetupServiceHost.Instance.ConfigurationManager;

        /// <summary>
        /// Gets the device classifications resolver.
        /// </summary>
        private static DeviceClassificationsResolver ClassificationsResolver => OfflineSetupServiceHost.Instance.ClassificationsResolver;

        /// <summary>
        /// Gets the Dante device driver lookup.
        /// </summary>
        private static DeviceDriverLookup DriverLookup => OfflineSetupServiceHost.Instance.DriverLookup;
        
        /// <summary>
        /// Gets the supported device classification provider.
        /// </summary>
        private static SupportedDeviceClassificationsProvider SupportedClassifications => OfflineSetupServiceHost.Instance.SupportedClassificationsProvider;

        #endregion



        #region Lookup implementation

        /// <summary>
        /// Finds a Dante device classification with the specified name.
        /// </summary>
        /// <param name="classificationName">
        /// The Dante device classification's name to resolve.
        /// </param>
        /// <returns>
        /// The found Dante device classification. May return <see cref="null"/>.
        /// </returns>
        private static DanteDeviceClassification ResolveClassification(string classificationName)
        {
            // The second argument is passed as true both here and in the driver lookups; a null or
            // unknown name yields a null classification, which callers treat as "no match".
            return ClassificationsResolver.ResolveNameToClassification(classificationName, true);
        }

        /// <summary>
        /// Finds a Dante device driver that matches the specified device name
        /// and optional offline device configuration.
        /// </summary>
        /// <param name="deviceName">
        /// A Dante device name to match.
        /// </param>
        /// <param name="configuration">
        /// The optional Dante offline device configuration to test.
        /// </param>
        /// <returns>
        /// The found Dante device driver. May return <see cref="null"/>.
        /// </returns>
        private static DanteDeviceDriver FindDeviceDriver(string deviceName, ISpecifiesOfflineDevice configuration = null)
        {
            // GetDeviceDrivers can return several drivers for one name, so the filter below picks
            // which one applies.
            var drivers = DriverLookup.GetDeviceDrivers(deviceName, true);

            // With no configuration the first driver by name is taken; with one, only a driver
            // whose connectors satisfy the configuration's link contract qualifies, so a name can
            // resolve here yet return null.
            return configuration == null
                       ? drivers.FirstOrDefault()
                       : drivers.FirstOrDefault(testDevice => IsContractuallyValid(configuration, testDevice));
        }

        /// <summary>
        /// Finds a Dante device driver that matches the specified device name
        /// and, if resolvable, the specified Dante device classification.
        /// </summary>
        /// <param name="deviceName">
        /// A Dante device name to match.
        /// </param>
        /// <param name="classificationName">
        /// The classification name.
        /// </param>
        /// <returns>
        /// The found Dante device driver. May return <see cref="null"/>.
        /// </returns>
        private static DanteDeviceDriver FindDeviceDriverByClassification(string deviceName, string classificationName)
        {
            var drivers = DriverLookup.GetDeviceDrivers(deviceName, true);
            var classification = ResolveClassification(classificationName);

            // An unresolvable classification name does not fail the lookup: it falls back to the
            // first driver matching the name, so a misspelt classification can still bind a driver
            // of another type.
            return classification == null
                       ? drivers.FirstOrDefault()
                       : drivers.FirstOrDefault(testDevice => testDevice.Classification.Equals(classification));
        }

        /// <summary>
        /// Returns an existing offline device configuration which is assigned
        /// to the specified device driver.
        /// </summary>
        /// <param name="driver">
        /// A device driver to find an assigned configuration for.
        /// </param>
        /// <returns>
        /// The offline device configuration (if any) assigned to the specified device driver.
        /// </returns>
        private static ISpecifiesOfflineDevice GetAssignedConfiguration(DanteDeviceDriver driver)
        {
            return ConfigurationManager.GetOfflineDeviceConfiguration(driver);
        }

        /// <summary>
        /// Gets an existing offline device configuration by its UId, tracing a warning
        /// naming the caller if none is found.
        /// </summary>
        /// <param name="configUid">
        /// The configuration UId to look for.
        /// </param>
        /// <param name="callerName">
        /// The name of the calling member, used in the trace message.
        /// </param>
        /// <returns>
        /// The found offline device configuration. May return <see cref="null"/>.
        /// </returns>
        private static ISpecifiesOfflineDevice GetConfiguration(ushort configUid, [CallerMemberName] string callerName = "")
        {
            // The UId is a ushort, so callers narrowing a wider UId (as BuildOfflineDevice does)
            // wrap values above 65535, e.g. 65537 becomes 1.
            var result = ConfigurationManager.GetOfflineDeviceConfiguration(configUid);

            if (result == null)
            {
                // The warning carries the caller's member name, supplied by CallerMemberName, so
                // each failed lookup shows which operation asked.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                                      $"{callerName}: configuration {configUid} not found.");
            }

            return result;
        }

        /// <summary>
        /// Checks if the particular configuration can be associated with the particular device driver.
        /// </summary>
        /// <param name="configuration">
        /// The configuration instance to check.
        /// </param>
        /// <param name="driver">
        /// The device driver instance to check.
        /// </param>
        /// <returns>
        /// <para><see langword="true"/> if any configured link contractually
        /// correspond to any of the device driver's offered connectors; otherwise,</para>
        /// <para><see langword="false"/> if none of the configured links contractually
        /// correspond to any of the device driver's offered connectors.</para>
        /// </returns>
        private static bool IsContractuallyValid(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
        {
            // Dereferences DeviceLink and its Contract, so the configuration must carry a link
            // when passed here.
            return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Builds a <see cref="OfflineDevice"/> object instance with the
        /// specified Dante device configuration.
        /// </summary>
        /// <param name="args">
        /// The Dante device configuration.
        /// </param>
        /// <returns>
        /// The Dante device configuration object.
        /// </returns>
        private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs args)
        {
            // Event arguments can arrive null; the handlers then skip the announcement instead of
            // sending an empty device.
            if (args == null)
            {
                return null;
            }

            // The configuration is fetched again by UId rather than taken from the event, so a
            // configuration deleted before the handler runs gives null and no announcement.
            var configuration = GetConfiguration((ushort) args.ConfigUId);
            return configuration?.BuildOfflineDevice();
        }

        #endregion

        
        #region **IOfflineSetupService Members

        /// <summary>
        /// Returns the <see cref="OfflineDevice"/> service version.
        /// </summary>
        /// <returns>
        /// The OfflineDevice service version.
        /// </returns>
        int IOfflineSetupService.OfflineSetupServiceVersion()
        {
            // Clients compare this against their own expected version; bump InterfaceVersion
            // whenever IOfflineSetupService changes.
            return InterfaceVersion;
        }

        /// <summary>
        /// Returns the supported device classification names.
        /// </summary>
        /// <returns>
        /// The supported device classification names.
        /// </returns>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications()
        {
            return SupportedClassifications.AllSupportedDeviceClassifications
                              .Select(device => device.Name)
                              .ToArray();
        }

        /// <summary>
        /// Returns the configured offline Dante devices.
        /// </summary>
        /// <returns>
        /// The configured offline Dante devices.
        /// </returns>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
        {
            // Each configuration builds its own OfflineDevice, so an empty collection returns an
            // empty array, never null.
            return ConfigurationManager.AllOfflineDeviceConfigurations
                                 .Select(device => device.BuildOfflineDevice())
                                 .ToArray();
        }

        /// <summary>
        /// Creates and returns a new unassigned <see cref="OfflineDevice"/> instance for
        /// the device classification with the specified name.
        /// </summary>
        /// <param name="classificationName">
        /// The classification name to match the offline device classification to.
        /// </param>
        /// <returns>
        /// The configured unassigned offline Dante device.
        /// </returns>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
        {
            var classification = ResolveClassification(classificationName);

            // Failures return null to the client instead of throwing, so a WCF fault is not raised
            // for a bad name.
            if (classification == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                                                      $@"Failed to resolve a valid Dante device classification from ""{classificationName}"".");
                return null;
            }

            infoTrace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                       0, $"Creating new offline Dante device configuration with classification {classification}.");

            var result = ConfigurationManager.CreateConfiguration(classification);

            // The manager may refuse creation and return null, which is passed back to the client
            // as a plain null.
            if (result == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
                return null;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Prepared new unassigned offline device configuration {0}.", result);
            return result.BuildOfflineDevice();
        }

        /// <summary>
        /// Creates and returns a new <see cref="OfflineDevice"/> instance for the
        /// Dante device driver identified by the specified name, and optionally with the
        /// device classification with the specified name.
        /// </summary>
        /// <param name="deviceName">
        /// The matching device name.
        /// </param>
        /// <param name="classificationName">
        /// The matching device classification name.
        /// </param>
        /// <returns>
        /// The configured offline Dante device.
        /// </returns>
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceName, string classificationName)
        {
            // The classification narrows the choice among drivers that share a name; see the
            // fallback in FindDeviceDriverByClassification.
            var driver = FindDeviceDriverByClassification(deviceName, classificationName);

            if (driver == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, $@"Failed to resolve ""{deviceName}"" to a Dante device driver.");
                return null;
            }

            infoTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Creating offline device configuration for Dante device {0}.", driver);
            // No duplicate check is made here, unlike reassignment, so any rule against assigning
            // one driver twice rests on AddDanteDevice.
            var result = ConfigurationManager.AddDanteDevice(driver);

            if (result == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceName);
                return null;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);
            return result.BuildOfflineDevice();
        }

        /// <summary>
        /// Deletes an existing offline Dante device configuration.
        /// </summary>
        /// <param name="configUid">
        /// The UId of the offline Dante device configuration to delete.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the specified offline device config
        /// was found and deleted; otherwise returns <see langword="false"/>.
        /// </returns>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort configUid)
        {
            infoTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleting offline Dante device configuration with UID {0}.", configUid);

            // Returns false both for an unknown UId and for a refused delete; the log does not
            // tell them apart.
            if (!ConfigurationManager.DeleteConfiguration(configUid))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to delete any device configuration with UID {0}.", configUid);
                return false;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Deleted device configuration with UID {0}.", configUid);
            return true;
        }

        /// <summary>
        /// Reassigns an existing offline Dante device configuration.
        /// </summary>
        /// <param name="configUid">
        /// The UId of the offline Dante device configuration to modify.
        /// </param>
        /// <param name="deviceName">
        /// The name of the new Dante device to assign the offline configuration to.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the specified offline device config
        /// was successfully reconfigured with the specified Dante device; otherwise
        /// no modifications are made to the offline device configuration and
        /// <see langword="false"/> is returned.
        /// </returns>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort configUid, string deviceName)
        {
            var subject = GetConfiguration(configUid);

            if (subject == null)
            {
                return false;
            }

            // The candidate driver must satisfy the existing configuration's link contract, not
            // just match the name.
            var driver = FindDeviceDriver(deviceName, subject);

            if (driver == null)
            {
                trace.TraceEvent(
                                        System.Diagnostics.TraceEventType.Warning,
                                        0,
                                        "Failed to resolve \"{0}\" to a Dante device driver.",
                                        deviceName);
                return false;
            }

            // A driver may hold only one configuration; reassigning onto an already assigned
            // driver is refused, even when that driver is already assigned to this same
            // configuration.
            var duplicate = GetAssignedConfiguration(driver);
            if (duplicate != null)
            {
                trace.TraceEvent(
                                        System.Diagnostics.TraceEventType.Warning,
                                        0,
                                        "Failed due to an existing assignment of specified device to offline device configuration at {0}.",
                                         duplicate.Uid);
                return false;
            }

            infoTrace.TraceEvent(
                                        System.Diagnostics.TraceEventType.Information,
                                        0,
                                        "Reassigning [{0}] with {1}.",
                                        subject,
                                        driver);

            // Checks above and this call are not atomic: with concurrent calls allowed, another
            // client can assign the driver in between, so the manager's result is the final word.
            if (!ConfigurationManager.ReassignConfiguration(configUid, driver))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                                       0, "Failed to reassign offline device configuration {0}.", subject.Uid);
                return false;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                   0, "Reassigned offline device configuration {0}.", subject.Uid);
            return true;
        }

        /// <summary>
        /// Deassigns an existing offline Dante device configuration.
        /// </summary>
        /// <param name="configUid">
        /// The UId of the offline Dante device configuration to modify.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the specified offline device config
        /// was successfully deassigned; otherwise returns <see langword="false"/>.
        /// </returns>
        bool IOfflineSetupService.DeassignOfflineDevice(ushort configUid)
        {
            infoTrace.TraceEvent(
                                        System.Diagnostics.TraceEventType.Information,
                                        0,
                                        "Deassigning offline Dante device configuration with UID {0}.",
                                        configUid);

            if (!ConfigurationManager.DeassignConfiguration(configUid))
            {
                trace.TraceEvent(
                                        System.Diagnostics.TraceEventType.Warning,
                                        0,
                                        "Failed to deassign at UID {0}.",
                                        configUid);
                return false;
            }

            trace.TraceEvent(
                                    System.Diagnostics.TraceEventType.Information,
                                    0,
                                    "Unmade assignment at {0}.",
                                    configUid);
            return true;
        }

        /// <summary>
        /// Configures an existing offline Dante device configuration.
        /// </summary>
        /// <param name="configUid">
        /// The UId of the offline Dante device configuration to modify.
        /// </param>
        /// <param name="inputsCount">
        /// The number if input connectors on the generic device.
        /// </param>
        /// <param name="outputsCount">
        /// The number if output connectors on the generic device.
        /// </param>
        /// <returns>
        /// Returns <see langword="true"/> if the specified offline device config
        /// was successfully configured; otherwise returns <see langword="false"/>.
        /// </returns>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort configUid, uint inputsCount, uint outputsCount)
        {
            var subject = GetConfiguration(configUid);

            if (subject == null)
            {
                return false;
            }

            // Only non-networked generic configurations take explicit connector counts.
            if (subject.IsNetworked)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Cannot reconfigure generic device at {0} because it is flagged as networked.", subject);
                return false;
            }
            
            if (subject.LinkedDevice == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "No device to reconfigure at {0}.", subject);
                return false;
            }

            // The uint counts are cast to int unchecked, so values above int.MaxValue become
            // negative, e.g. 4294967295 becomes -1.
            var capabilities = new Capabilities(isNetworked:false, inputsCount:(int) inputsCount, outputsCount:(int) outputsCount);

            infoTrace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                       0, "Reconfiguring [{0}] with {1}.", subject, capabilities);

            // The manager's result is the final word on whether the reconfiguration took effect.
            if (!ConfigurationManager.Reconfigure(configUid, capabilities))
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                                       0, "Failed to reconfigure offline device configuration {0}.", configUid);
                return false;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).", configUid, inputsCount, outputsCount);
            return true;
        }

        #endregion



        #region Configuration event listeners

        /// <summary>
        /// Handler for any increase in the configuration set.
        /// </summary>
        /// <param name="sender">
        /// The object triggering this event.
        /// </param>
        /// <param name="args">
        /// Additional event arguments.
        /// </param>
        private void OnConfigurationAdded(object sender, ConfigurationEventArgs args)
        {
            // Subscribers receive the full device description, not just the UId, for new
            // configurations.
            var newConfig = BuildOfflineDevice(args);

            if (newConfig == null)
            {
                return;
            }

            // Make the announcement.
            base.MakeAnnouncement(service => service
                                                   .HandleNewConfigurationPrepared(newConfig));
        }

        /// <summary>
        /// Handler for any decrease in the configuration set.
        /// </summary>
        /// <param name="sender">
        /// The object triggering this event.
        /// </param>
        /// <param name="args">
        /// Additional event arguments.
        /// </param>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs args)
        {
            // Make the announcement.
            base.MakeAnnouncement(service => service
                                             .HandleConfigurationDeleted((ushort)args.ConfigUId));
        }

        /// <summary>
        /// Handler for any reset of the configuration set membership.
        /// </summary>
        /// <param name="sender">The object triggering this event.</param>
        /// <param name="args">Additional event arguments.</param>
        private void OnConfigurationCollectionChanged(object sender, EventArgs args)
        {
            // Make the announcement.
            base.MakeAnnouncement(service => service
                                             .HandleCollectionUpdated());
        }

        /// <summary>
        /// Handler for an unspecified state change of an offline device configuration
        /// in the set.
        /// </summary>
        /// <param name="sender">
        /// The object triggering this event.
        /// </param>
        /// <param name="args">
        /// Additional event arguments.
        /// </param>
        private void OnConfigurationUpdated(object sender, ConfigurationEventArgs args)
        {
            // Updates and property changes both reach clients as HandleConfigurationUpdated, so
            // clients cannot tell the two apart.
            var changed = BuildOfflineDevice(args);

            if (changed == null)
            {
                return;
            }
           
            // Make the announcement.
            base.MakeAnnouncement(service => service
                                                   .HandleConfigurationUpdated(changed));
        }

        /// <summary>
        /// Handler for a property change of an offline device configuration in the set.
        /// </summary>
        /// <param name="sender">The object triggering this event.</param>
        /// <param name="args">Additional event arguments.</param>
        private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs args)
        {
            // Same announcement as OnConfigurationUpdated; a null build means the configuration
            // has gone and nothing is sent.
            var changed = BuildOfflineDevice(args);

            if (changed == null)
            {
                return;
            }

            // Make the announcement.
            base.MakeAnnouncement(service => service
                                                   .HandleConfigurationUpdated(changed));
        }

        #endregion

        /// <summary>
        /// Exports an <see cref="IDescribesService"/> engine binding the
        /// <see cref="OfflineSetupService"/> and <see cref="IOfflineSetupService"/>
        /// together for channel provisioning with the service endpoint host.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
        {
            /// <summary>
            /// Importing the host forces MEF to build OfflineSetupServiceHost, and so set Instance,
            /// before the service is provisioned; the parameter is otherwise unused.
            /// </summary>
            [ImportingConstructor]
            private OfflineSetupServiceDescriptor([Import] OfflineSetupServiceHost host)
            {
            }
        }
    }
}
