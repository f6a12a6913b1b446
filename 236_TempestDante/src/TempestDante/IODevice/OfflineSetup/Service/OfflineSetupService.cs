/*
 * Exposes the offline Dante device configuration store as a callback-capable remote service:
 * clients list, create, assign, reassign, deassign, reconfigure and delete offline device
 * configurations, and each call is passed on to the shared IConfiguresOfflineDevices store.
 * Results go back to the client as OfflineDevice objects or success flags, and each failure is
 * logged and returned as null or false rather than thrown. Changes raised by the store are turned
 * into callback announcements for subscribed clients. The store reaches the service through a
 * static field that a nested MEF-exported descriptor fills, so that descriptor must be constructed
 * before any service instance.
 */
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

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// Single instance mode means one service object serves every client, and Multiple concurrency
    /// lets their calls run at the same time, so every member works only on the shared store and
    /// static helpers and keeps no per-call state of its own.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        AddressFilterMode = AddressFilterMode.Any,
        MaxItemsInObjectGraph = int.MaxValue)]
    internal sealed class OfflineSetupService :
        ServiceWithCallback<IOfflineSetupServiceCallback>, IOfflineSetupService, ISubscribesServiceCallbacks, IKeepAlive
    {
        private const string ServiceName = "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService(info)", SourceLevels.Information);

        /// <summary>
        /// Subscribes to the store's five change events; deviceConfigurations must already be set
        /// by the descriptor, otherwise the first += throws a NullReferenceException.
        /// </summary>
        public OfflineSetupService() : base(ServiceName, trace)
        {
            deviceConfigurations.ConfigurationAdded += OnConfigurationAdded;
            deviceConfigurations.ConfigurationDeleted += OnConfigurationDeleted;
            deviceConfigurations.ConfigurationCollectionChanged += OnConfigurationCollectionChanged;
            deviceConfigurations.ConfigurationUpdated += OnConfigurationUpdated;
            deviceConfigurations.ConfigurationPropertiesChanged += OnConfigurationPropertiesChanged;
        }

        /// <summary>
        /// Unsubscribes the same five handlers so the static store no longer holds a reference to
        /// this disposed instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    deviceConfigurations.ConfigurationAdded -= OnConfigurationAdded;
                    deviceConfigurations.ConfigurationDeleted -= OnConfigurationDeleted;
                    deviceConfigurations.ConfigurationCollectionChanged -= OnConfigurationCollectionChanged;
                    deviceConfigurations.ConfigurationUpdated -= OnConfigurationUpdated;
                    deviceConfigurations.ConfigurationPropertiesChanged -= OnConfigurationPropertiesChanged;
                }
            }
            finally
            {
                // Runs in finally so the base class is disposed even if an unsubscribe throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Exported to MEF as the service's description; its importing constructor is the only code
        /// shown that assigns the static store.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class OfflineSetupServiceDescriptor : ServiceDescriptor<OfflineSetupService, IOfflineSetupService>
        {
            [ImportingConstructor]
            private OfflineSetupServiceDescriptor(IConfiguresOfflineDevices configurations)
            {
                // Writes a static field, so the most recently constructed descriptor decides the
                // store that every service instance uses.
                deviceConfigurations = configurations;
            }
        }

        private static IConfiguresOfflineDevices deviceConfigurations;

        /// <summary>
        /// Returned unchanged by OfflineSetupServiceVersion.
        /// </summary>
        public const int ServiceVersion = 1;

        int IOfflineSetupService.OfflineSetupServiceVersion()
        {
            return ServiceVersion;
        }

        /// <summary>
        /// Returns only the Name of each supported classification, in the provider's order.
        /// </summary>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications() { return
                Singleton<SupportedDeviceClassificationsProvider>.Instance.AllSupportedDeviceClassifications
                       .Select(classification => classification.Name).ToArray(); }

        /// <summary>
        /// Builds a fresh OfflineDevice from every stored configuration on each call; an empty
        /// store gives an empty array.
        /// </summary>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices() {
            return deviceConfigurations.AllOfflineDeviceConfigurations
                .Select(configuration => configuration.BuildOfflineDevice()).ToArray(); }

        private static DanteDeviceClassification ResolveClassification(string classificationName) 
            => DeviceClassificationsResolver.ResolveNameToClassification(classificationName, true);

        /// <summary>
        /// Shared by the named and the generic create calls; returns null when the name does not
        /// resolve or when the store declines to create a configuration, and logs a warning in both
        /// cases.
        /// </summary>
        private OfflineDevice CreateUnassignedDevice(string classificationName, Capabilities capabilities)
        {
            DanteDeviceClassification classification = ResolveClassification(classificationName);
            if (classification == null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);
                return null;
            }

            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Creating new offline Dante device configuration with classification {0}.", classification);

            ISpecifiesOfflineDevice specifiesOfflineDevice = 
                deviceConfigurations.CreateConfiguration(classification, capabilities);
            if (specifiesOfflineDevice == null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to create a new unassigned offline device configuration ({0}).", classification);
                return null;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Prepared new unassigned offline device configuration {0}.", specifiesOfflineDevice);

            return specifiesOfflineDevice.BuildOfflineDevice();
        }

        /// <summary>
        /// Passes null capabilities, so the capabilities come from the store's handling of the
        /// resolved classification alone.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName) 
            => CreateUnassignedDevice(classificationName, null);

        /// <summary>
        /// Always uses the classification name "Generic" and builds explicit capabilities from the
        /// requested input and output counts.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateUnassignedGenericOfflineDevice(
            int inputs, int outputs) => CreateUnassignedDevice(
                "Generic", new Capabilities(false, inputs, outputs));

        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(string deviceName, string classificationName) {
            // If classificationName does not resolve, any driver with the given name is accepted
            // whatever its classification.
            DanteDeviceDriver driver = FindDeviceDriverByClassification(deviceName, classificationName);
            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return null;
            }

            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Creating offline device configuration for Dante device {0}.", driver);

            ISpecifiesOfflineDevice specifiesOfflineDevice = deviceConfigurations.AddDanteDevice(driver);
            if (specifiesOfflineDevice == null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceName);
                return null;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);

            return specifiesOfflineDevice.BuildOfflineDevice();
        }

        /// <summary>
        /// The store's return value alone decides the result; an unknown UID gives false with a
        /// warning.
        /// </summary>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
        {
            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Deleting offline Dante device configuration with UID {0}.", uid);

            if (!deviceConfigurations.DeleteConfiguration(uid))
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to delete any device configuration with UID {0}.", uid);
                return false;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Deleted device configuration with UID {0}.", uid);

            return true;
        }

        /// <summary>
        /// Checks run in this order: the configuration must exist, the named driver must satisfy
        /// that configuration's contract, and the driver must not already be assigned to any
        /// configuration, this one included, before the store is asked to reassign.
        /// </summary>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string deviceName)
        {
            ISpecifiesOfflineDevice specifiesOfflineDevice = GetConfiguration(uid);
            if (specifiesOfflineDevice == null)
                return false;

            DanteDeviceDriver driver = FindDeviceDriver(deviceName, specifiesOfflineDevice);
            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);
                return false;
            }

            // Blocks a driver already held by another configuration; because the UID is not
            // compared, asking to reassign a configuration to the driver it already has also
            // returns false.
            ISpecifiesOfflineDevice presetDevice = FindConfigurationForDriver(driver);
            if (presetDevice != null)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0,
                    "Failed due to an existing assignment of specified device to offline device configuration at {0}.",
                    presetDevice.Uid);
                return false;
            }

            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Reassigning [{0}] with {1}.", specifiesOfflineDevice, driver);

            if (!deviceConfigurations.ReassignConfiguration(uid, driver))
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to reassign offline device configuration {0}.", specifiesOfflineDevice.Uid);
                return false;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Reassigned offline device configuration {0}.", specifiesOfflineDevice.Uid);

            return true;
        }

        /// <summary>
        /// Unlike reassignment, no lookup is made first; the store alone reports whether the UID
        /// existed and could be deassigned.
        /// </summary>
        bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
        {
            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Deassigning offline Dante device configuration with UID {0}.", uid);

            if (!deviceConfigurations.DeassignConfiguration(uid))
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to deassign at UID {0}.", uid);
                return false;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Unmade assignment at {0}.", uid);

            return true;
        }

        /// <summary>
        /// Only a configuration that is not networked and has a linked device can be reconfigured;
        /// a missing linked device is logged as an error, the other failures as warnings.
        /// </summary>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(
            ushort uid, uint inputs, uint outputs)
        {
            ISpecifiesOfflineDevice specifiesOfflineDevice = GetConfiguration(uid);
            if (specifiesOfflineDevice == null)
                return false;
            
            if (specifiesOfflineDevice.IsNetworked)
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Cannot reconfigure generic device at {0} because it is flagged as networked.",
                    specifiesOfflineDevice);
                return false;
            }

            if (specifiesOfflineDevice.LinkedDevice == null)
            {
                trace.TraceEvent(TraceEventType.Error,
                    0, "No device to reconfigure at {0}.", specifiesOfflineDevice);
                return false;
            }

            // The unsigned counts are cast to int; in an unchecked context a value above
            // int.MaxValue, such as 2147483648, becomes -2147483648.
            Capabilities capabilities = new Capabilities(false, (int)inputs, (int)outputs);            

            infoTrace.TraceEvent(TraceEventType.Information,
                0, "Reconfiguring [{0}] with {1}.", specifiesOfflineDevice, capabilities);

            if (!deviceConfigurations.Reconfigure(uid, capabilities))
            {
                trace.TraceEvent(TraceEventType.Warning,
                    0, "Failed to reconfigure device at configuration {0}.", uid);
                return false;
            }

            trace.TraceEvent(TraceEventType.Information,
                0, "Reconfigured device at configuration {0} with {1} input(s) and {2} output(s).",
                uid, inputs, outputs);

            return true;
        }

        /// <summary>
        /// Without a configuration the first driver found by name is returned; with one, the first
        /// driver the configuration's device contract accepts, or null if none does.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriver(string deviceName, ISpecifiesOfflineDevice configuration = null)
        {
            DanteDeviceDriver[] drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
            if (configuration == null)
                return drivers.FirstOrDefault();

            return drivers.FirstOrDefault(driver => IsDriverValidFor(configuration, driver));
        }

        /// <summary>
        /// Dereferences DeviceLink and its Contract without null checks, so callers must pass a
        /// configuration that has both.
        /// </summary>
        private static bool IsDriverValidFor(ISpecifiesOfflineDevice configuration, DanteDeviceDriver driver)
        {
            return configuration.DeviceLink.Contract.DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Looks up drivers by name, then narrows them by classification only when the name
        /// resolves; for example an unresolvable classification name returns the first driver
        /// found, or null if the name matches none.
        /// </summary>
        private static DanteDeviceDriver FindDeviceDriverByClassification(string deviceName, string classificationName)
        {
            DanteDeviceDriver[] drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(deviceName, true);
            DanteDeviceClassification classification = ResolveClassification(classificationName);
            if (classification == null)
                return drivers.FirstOrDefault();

            return drivers.FirstOrDefault(driver => driver.Classification.Equals(classification));
        }

        /// <summary>
        /// Looks a configuration up by driver rather than by UID; a non-null result means the
        /// driver is already assigned somewhere.
        /// </summary>
        private static ISpecifiesOfflineDevice FindConfigurationForDriver(DanteDeviceDriver driver) 
            => deviceConfigurations.GetOfflineDeviceConfiguration(driver);

        /// <summary>
        /// CallerMemberName fills callerName with the calling member's name, so the not-found
        /// warning tells which operation asked for the missing UID.
        /// </summary>
        private static ISpecifiesOfflineDevice GetConfiguration(
            ushort uid, [CallerMemberName] string callerName = "")
        {
            ISpecifiesOfflineDevice specifiesOfflineDevice = deviceConfigurations.GetOfflineDeviceConfiguration(uid);
            if (specifiesOfflineDevice == null)
                trace.TraceEvent(TraceEventType.Warning,
                    0, "{0}: configuration {1} not found.", callerName, uid);

            return specifiesOfflineDevice;
        }

        /// <summary>
        /// Looks the configuration up again by the event's UID instead of using data in the event,
        /// so the device reflects the store's current state; a null args or a UID no longer present
        /// gives null.
        /// </summary>
        private static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs args)
        {
            if (args == null)
                return null;

            // The cast keeps only the low 16 bits of ConfigUId, matching the ushort UIDs used
            // throughout the service.
            ISpecifiesOfflineDevice specifiesOfflineDevice = GetConfiguration((ushort)args.ConfigUId);
            return specifiesOfflineDevice?.BuildOfflineDevice();
        }

        /// <summary>
        /// Announces only when the new configuration can still be found and built; otherwise no
        /// callback is made.
        /// </summary>
        private void OnConfigurationAdded(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice offlineDevice = BuildOfflineDevice(args);
            if(offlineDevice != null)
                MakeAnnouncement(callback => callback.HandleNewConfigurationPrepared(offlineDevice));
        }

        /// <summary>
        /// No device is built here, since the configuration is already gone; only its UID is
        /// announced, and a null args would throw.
        /// </summary>
        private void OnConfigurationDeleted(object sender, ConfigurationEventArgs args) =>
            MakeAnnouncement(callback => callback.HandleConfigurationDeleted((ushort)args.ConfigUId));

        /// <summary>
        /// Carries no details, so clients learn only that the collection changed.
        /// </summary>
        private void OnConfigurationCollectionChanged(object sender, EventArgs args) =>
            MakeAnnouncement(callback => callback.HandleCollectionUpdated());

        /// <summary>
        /// Sends the rebuilt device to clients, or nothing when the configuration can no longer be
        /// found.
        /// </summary>
        private void OnConfigurationUpdated(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice offlineDevice = BuildOfflineDevice(args);
            if(offlineDevice != null)
                MakeAnnouncement(callback => callback.HandleConfigurationUpdated(offlineDevice));
        }

        /// <summary>
        /// Reports property changes through the same HandleConfigurationUpdated callback as full
        /// updates, so clients cannot tell the two events apart.
        /// </summary>
        private void OnConfigurationPropertiesChanged(object sender, ConfigurationEventArgs args)
        {
            OfflineDevice offlineDevice = BuildOfflineDevice(args);
            if(offlineDevice != null)
                MakeAnnouncement(callback => callback.HandleConfigurationUpdated(offlineDevice));
        }
    }
}
