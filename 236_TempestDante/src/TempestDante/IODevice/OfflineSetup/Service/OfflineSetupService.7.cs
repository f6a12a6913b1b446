using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Service;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkUtils;



namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// This class holds all of the code necessary to run as a WCF remoting service.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode     = ConcurrencyMode.Multiple,   // Service can process calls concurrently.
        AddressFilterMode   = AddressFilterMode.Any,      // Don't do any client address restriction/filtering.
        MaxItemsInObjectGraph = int.MaxValue
    )]
    internal sealed class OfflineSetupService :
        ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive
    {
        /// <summary>
        /// Shared by every service instance and set only by the MEF-created ServiceSlot
        /// constructor, so that constructor must run before this service is constructed, or the
        /// event hookups below dereference null.
        /// </summary>
        private static IConfiguresOfflineDevices valuesInstance;

        /// <summary>The system level protocol version of the offline setup component.</summary>
        public const int ServiceVersion = 1;

        private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(ServiceName);

        private static readonly SeverityTraceSource traceSourceVerbose =
            new SeverityTraceSource(
                ServiceName + "(info)",
                SourceLevels.Information
            );


        /// <summary>Constructor.</summary>
        public OfflineSetupService()
            : base(ServiceName, traceSource)
        {
            // These subscriptions keep this instance reachable from the shared configuration
            // store, so each one must be undone in Dispose or handlers keep firing on a dead
            // instance.
            valuesInstance.ConfigurationAdded += OnConfigurationAdded;
            valuesInstance.ConfigurationDeleted += OnConfigurationDeleted;
            valuesInstance.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
            valuesInstance.ConfigurationUpdated += OnConfigurationUpdated;
            valuesInstance.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
        }


        /// <summary>
        /// Disposes of this instance. Handles 'disposing' called by Dispose(), should not 
        /// be called by any other method.
        /// </summary>
        /// <param name="disposing">True when called from Dispose().</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Only the managed path unhooks, because valuesInstance is itself a managed object
                // and may be gone during finalization.
                if (disposing)
                {
                    // We must unhook these event handlers.
                    valuesInstance.ConfigurationAdded -= OnConfigurationAdded;
                    valuesInstance.ConfigurationDeleted -= OnConfigurationDeleted;
                    valuesInstance.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
                    valuesInstance.ConfigurationUpdated -= OnConfigurationUpdated;
                    valuesInstance.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
                }
            }
            finally
            {
                // Runs even if unhooking throws, so the base callback plumbing is always released.
                base.Dispose(disposing);
            }
        }


        /// <summary>Gets the device classification identified by the given string.</summary>
        /// <param name="deviceClassificationName">The device classification enum name string.</param>
        /// <returns>The identified <see cref="DanteDeviceClassification"/>, null if not found.</returns>
        private static DanteDeviceClassification ResolveDeviceClassification(
            string deviceClassificationName)
        {
            // The second argument is passed through as given; a name that does not resolve yields
            // null, which callers treat as "no filter" or as an error.
            return DeviceClassificationsResolver.ResolveNameToClassification(
                deviceClassificationName, true);
        }


        /// <summary>Gets the first found device driver matching the given filters.</summary>
        /// <param name="danteDeviceName">The name of the Dante device to search for.</param>
        /// <param name="findOfflineConfig">An optional any-matching filter.</param>
        /// <returns>The found driver, or null if not found.</returns>
        private static DanteDeviceDriver FindDeviceDriver(
            string danteDeviceName,
            ISpecifiesOfflineDevice findOfflineConfig = null)
        {
            // A device name can map to several drivers, so the optional filter picks the first one
            // that matches; without a filter, list order decides.
            var drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(danteDeviceName, true);
            return (findOfflineConfig == null) ? drivers.FirstOrDefault() :
                drivers.FirstOrDefault(drv => CheckDriverMatch(findOfflineConfig, drv));
        }


        /// <summary>
        /// Same lookup as FindDeviceDriver, but filters on classification; an unresolvable
        /// classification name falls back to the first driver of that name instead of failing.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriverByClassification(
            string danteDeviceName,
            string deviceClassificationName)
        {
            var drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(danteDeviceName, true);
            var filterDeviceClassification = ResolveDeviceClassification(deviceClassificationName);
            return (filterDeviceClassification == null) ? drivers.FirstOrDefault() :
                drivers.FirstOrDefault(drv => drv.Classification.Equals(filterDeviceClassification));
        }


        /// <summary>
        /// Gets the first found offline device configuration matching the given driver.
        /// </summary>
        /// <param name="driver">The Dante device driver to associate with the configuration.</param>
        /// <returns>The found offline config, or null if not found.</returns>
        private static ISpecifiesOfflineDevice FindConfigurationForDriver(DanteDeviceDriver driver)
        {
            return valuesInstance.GetOfflineDeviceConfiguration(driver);
        }


        /// <summary>
        /// Gets an offline device configuration by UID.
        /// </summary>
        /// <param name="offlineSetupUid">The UID of the offline configuration to retrieve.</param>
        /// <param name="methodName">The caller's name.</param>
        /// <returns>The specified offline config, or null if not found.</returns>
        private static ISpecifiesOfflineDevice GetConfiguration(ushort offlineSetupUid,
            [CallerMemberName] string methodName = "")
        {
            // A missing UID is logged with the caller's name rather than thrown, so each public
            // operation can turn it into a false or null result.
            var offlineDeviceConfig = valuesInstance.GetOfflineDeviceConfiguration(offlineSetupUid);

            if (offlineDeviceConfig == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "{0}: configuration {1} not found.", methodName, offlineSetupUid);
            }

            return offlineDeviceConfig;
        }


        /// <summary>
        /// Checks the content of the two given items for they are comparable/equal.
        /// </summary>
        /// <param name="config">The offline device configuration to look for.</param>
        /// <param name="driver">The device driver to inspect.</param>
        /// <returns>True if the supplied parameters are matching/comparable/equal.</returns>
        private static bool CheckDriverMatch(ISpecifiesOfflineDevice config, DanteDeviceDriver driver)
        {
            // A driver matches when it satisfies the contract recorded on the configuration's
            // device link, not when names are equal.
            return config.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
        }


        /// <summary>
        /// Gets a new <see cref="OfflineDevice"/> built from the identified configuration.
        /// </summary>
        /// <param name="args">Identifies the config to find.</param>
        /// <returns>An <see cref="OfflineDevice"/>, or null if not found.</returns>
        private static OfflineDevice CreateOfflineDevice(ConfigurationEventArgs args)
        {
            // Handlers pass event args straight through, so a null argument means "nothing to
            // announce" rather than an error.
            if (args == null) return null;

            // The method name is passed explicitly because CallerMemberName would record
            // CreateOfflineDevice, while the log should name the build step.
            var offlineDeviceConfig = GetConfiguration((ushort)args.ConfigUId,
                "BuildOfflineDevice");

            return (offlineDeviceConfig == null) ? null : offlineDeviceConfig.BuildOfflineDevice();
        }


        #region Concrete implementations of IOfflineSetupService methods.

        /// <summary>
        /// Gets the system level protocol version of the offline setup component.
        /// </summary>
        /// <returns>The system level protocol version number.</returns>
        int IOfflineSetupService.OfflineSetupServiceVersion()
        {
            // Clients compare this to their own protocol version; bump the constant when the
            // contract changes.
            return ServiceVersion;
        }


        /// <summary>
        /// Gets the array of supported Dante Device Classifications.
        /// </summary>
        /// <returns>An array of strings.</returns>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications()
        {
            // Clients pass these names back to the create methods, so they must stay in the form
            // ResolveDeviceClassification accepts.
            return Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications
                .Select(c => c.Name)
                .ToArray();
        }


        /// <summary>Gets all of the offline configurations.</summary>
        /// <returns>An array of offline configurations.</returns>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
        {
            // Every call builds fresh OfflineDevice objects, so clients never get the stored
            // configurations themselves.
            return valuesInstance.AllOfflineDeviceConfigurations
                .Select(cfg => cfg.BuildOfflineDevice())
                .ToArray();
        }


        /// <summary>
        /// Creates a new configuration for a device classification.
        /// </summary>
        /// <remarks>
        /// Responds by sending a ConfigurationAdded() event to registered callbacks.
        /// </remarks>
        /// <param name="deviceClassificationName">Identifies the device classification.</param>
        /// <returns>The created <see cref="OfflineDevice"/>, or null upon error.</returns>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string deviceClassificationName)
        {
            // We need to resolve the given device classification name.
            var deviceClassification = ResolveDeviceClassification(deviceClassificationName);

            // An unknown classification is reported as null rather than a fault so remote clients
            // are not disconnected by bad input.
            if (deviceClassification == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve a valid Dante device classification from \"{0}\".",
                    deviceClassificationName);

                return null;
            }

            // Create a new offline device configuration for the specified classification.

            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Creating new offline Dante device configuration with classification {0}.",
                deviceClassification);

            // The ConfigurationAdded notification comes from the store, not from this method, so
            // subscribers hear of it through OnConfigurationAdded.
            var configuration = valuesInstance.CreateConfiguration(deviceClassification);

            if (configuration == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to create a new unassigned offline device configuration ({0}).",
                    deviceClassification);

                return null;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Prepared new unassigned offline device configuration {0}.",
                configuration);

            return configuration.BuildOfflineDevice();
        }


        /// <summary>
        /// Creates a new configuration for a named Dante device.
        /// </summary>
        /// <remarks>
        /// Responds by sending a ConfigurationAdded() event to registered callbacks.
        /// </remarks>
        /// <param name="danteDeviceName">Identifies the named device driver with which to associate with the new device config.</param>
        /// <param name="deviceClassificationName">Identifies the device classification.</param>
        /// <returns>The created <see cref="OfflineDevice"/>, or null upon error.</returns>
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string danteDeviceName, string deviceClassificationName)
        {
            // We need to find the device driver.

            var driver = FindDeviceDriverByClassification(danteDeviceName, deviceClassificationName);

            // Covers both an unknown device name and a name whose drivers all have another
            // classification.
            if (driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve \"{0}\" to a Dante device driver.", danteDeviceName);

                return null;
            }

            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Creating offline device configuration for Dante device {0}.", driver);

            // Create a new offline device configuration for the specified driver.

            var configuration = valuesInstance.AddDanteDevice(driver);

            // A null result from the store is reported the same way as a missing driver: null back
            // to the caller.
            if (configuration == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to create a new configuration for Dante device driver: \"{0}\".",
                    danteDeviceName);

                return null;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Prepared new offline device configuration assigned to device driver: {0}.",
                danteDeviceName);

            return configuration.BuildOfflineDevice();
        }


        /// <summary>
        /// Deletes a named Dante device configuration.
        /// </summary>
        /// <remarks>
        /// Responds by sending a ConfigurationDeleted() event to registered callbacks.
        /// </remarks>
        /// <param name="offlineSetupUid">The UID of the offline configuration to destroy.</param>
        /// <returns>True upon success, false otherwise.</returns>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort offlineSetupUid)
        {
            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Deleting offline Dante device configuration with UID {0}.",
                offlineSetupUid);

            // The store alone decides whether the UID existed; false covers both an unknown UID
            // and a failed delete.
            if (!valuesInstance.DeleteConfiguration(offlineSetupUid))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to delete any device configuration with UID {0}.",
                    offlineSetupUid);

                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Deleted device configuration with UID {0}.", offlineSetupUid);

            return true;
        }


        /// <summary>
        /// Reassigns the given offline device configuration with a new device driver.
        /// </summary>
        /// <param name="offlineSetupUid">The offline device configuration to reassign.</param>
        /// <param name="danteDeviceName">The name of the device driver to reassign to.</param>
        /// <returns>True upon success, false otherwise.</returns>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort offlineSetupUid, string danteDeviceName)
        {
            // The configuration is fetched first because its contract filters which of the named
            // drivers may be chosen.
            var offlineDeviceConfig = GetConfiguration(offlineSetupUid, "ReassignOfflineDevice");
            if (offlineDeviceConfig == null) { return false; }

            var driver = FindDeviceDriver(danteDeviceName, offlineDeviceConfig);

            if (driver == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve \"{0}\" to a Dante device driver.", danteDeviceName);

                return false;
            }

            // A driver may belong to only one configuration, so a driver already assigned
            // elsewhere, or to this one, is refused instead of being moved.
            var existing = FindConfigurationForDriver(driver);

            if (existing != null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed due to an existing assignment of specified device to offline device configuration at {0}.", existing.Uid);

                return false;
            }

            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Reassigning [{0}] with {1}.", offlineDeviceConfig, driver);

            // Checks above are done before this call, so nothing is changed in the store when any
            // of them fails.
            if (!valuesInstance.ReassignConfiguration(offlineSetupUid, driver))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to reassign offline device configuration {0}.", offlineDeviceConfig.Uid);

                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Reassigned offline device configuration {0}.", offlineDeviceConfig.Uid);

            return true;
        }


        /// <summary>
        /// Deassigns the given offline device configuration from its device driver.
        /// </summary>
        /// <param name="offlineSetupUid">The offline device configuration to deassign.</param>
        /// <returns>True upon success, false otherwise.</returns>
        bool IOfflineSetupService.DeassignOfflineDevice(ushort offlineSetupUid)
        {
            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Deassigning offline Dante device configuration with UID {0}.",
                offlineSetupUid);

            // The store decides both existence and whether anything was assigned; both failures
            // give false.
            if (!valuesInstance.DeassignConfiguration(offlineSetupUid))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to deassign at UID {0}.",
                    offlineSetupUid);

                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Unmade assignment at {0}.",
                offlineSetupUid);

            return true;
        }


        /// <summary>
        /// Configures settings for the specified generic device configuration (read: unassigned offline device config).
        /// </summary>
        /// <remarks>
        /// Responds by sending a ConfigurationUpdated() event to registered callbacks.
        /// </remarks>
        /// <param name="offlineSetupUid">The device configuration's UID.</param>
        /// <param name="requestedInputAudioLines">The number of requested input(s))</param>
        /// <param name="requestedOutputAudioLines">The number of request output(s).</param>
        /// <returns>True upon success, false otherwise.</returns>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(ushort offlineSetupUid,
            uint requestedInputAudioLines, uint requestedOutputAudioLines)
        {
            var offlineDeviceConfig = GetConfiguration(offlineSetupUid,
                "ConfigureGenericDeviceConfiguration");

            if (offlineDeviceConfig == null) { return false; }

            // Only configurations not flagged as networked may have their line counts changed
            // here.
            if (offlineDeviceConfig.IsNetworked)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Cannot reconfigure generic device at {0} because it is flagged as networked.",
                    offlineDeviceConfig);

                return false;
            }

            // Checked after the networked flag, so a networked configuration reports that reason
            // first.
            if (offlineDeviceConfig.LinkedDevice == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "No device to reconfigure at {0}.", offlineDeviceConfig);

                return false;
            }

            // Build the capabilities descriptor to use as replacement.
            var r = new Capabilities(
                false,
                (int)requestedInputAudioLines,
                (int)requestedOutputAudioLines
            );

            traceSourceVerbose.TraceEvent(TraceEventType.Information, 0,
                "Reconfiguring [{0}] with {1}.", offlineDeviceConfig, r);

            // Now reconfigure...
            if (!valuesInstance.Reconfigure(offlineSetupUid, r))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to reconfigure device at configuration {0}.",
                    offlineSetupUid);

                return false;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).",
                offlineSetupUid, requestedInputAudioLines, requestedOutputAudioLines);

            return true;
        }

        #endregion


        #region DeviceManager event forwards

        private void OnConfigurationAdded(object sender,
            ConfigurationEventArgs e)
        {
            // When the configuration cannot be found by the time the event arrives, subscribers
            // are not told it was added.
            var offlineDevice = CreateOfflineDevice(e);

            if (offlineDevice != null)
            {
                MakeAnnouncement(
                    cb => cb.HandleNewConfigurationPrepared(offlineDevice)
                );
            }
        }


        private void OnConfigurationDeleted(object sender,
            ConfigurationEventArgs e)
        {
            // Only the UID is sent, since the deleted configuration can no longer be looked up;
            // ConfigUId is narrowed to ushort to match the service's UID type.
            MakeAnnouncement(
                cb => cb.HandleConfigurationDeleted((ushort)e.ConfigUId)
            );
        }


        private void OnConfigurationCollectionChanged(object sender, EventArgs e)
        {
            MakeAnnouncement(
                cb => cb.HandleCollectionUpdated()
            );
        }


        private void OnConfigurationUpdated(object sender,
            ConfigurationEventArgs e)
        {
            var offlineDevice = CreateOfflineDevice(e);

            if (offlineDevice != null)
            {
                MakeAnnouncement(
                    cb => cb.HandleConfigurationUpdated(offlineDevice)
                );
            }
        }


        private void OnConfigurationPropertiesChanged(object sender,
            ConfigurationEventArgs e)
        {
            // Property changes are announced as an ordinary update, so clients cannot tell the two
            // events apart.
            var offlineDevice = CreateOfflineDevice(e);

            if (offlineDevice != null)
            {
                MakeAnnouncement(
                    cb => cb.HandleConfigurationUpdated(offlineDevice)
                );
            }
        }

        #endregion


        /// <summary>
        /// This class is used to enumerate service instances that represent this
        /// service.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class ServiceSlot :
            ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="offlineDevices">The offline device configurations served by the service.</param>
            [ImportingConstructor]
            private ServiceSlot(
                IConfiguresOfflineDevices offlineDevices)
            {
                // Sets the static store used by every OfflineSetupService; it must be assigned
                // before the first service instance is constructed.
                valuesInstance = offlineDevices;
            }
        }
    }
}
