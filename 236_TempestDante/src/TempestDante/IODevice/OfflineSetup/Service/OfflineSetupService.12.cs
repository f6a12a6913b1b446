/*
 * Implements the offline-device setup service as one WCF service object whose calls may run
 * concurrently, working over configurations held by an offline-device configurator. Every
 * collaborator is read on each use from the static OfflineSetupServiceDependencies.Instance, so
 * that instance must be composed before any call or event arrives; the nested MEF-exported host
 * imports it for that reason. Requests look up or create configurations and drivers, then turn a
 * configuration into an OfflineDevice snapshot through BuildOfflineDevice. Configurator events
 * subscribed in the constructor are rebuilt into snapshots and pushed to client callbacks through
 * the base class until DeleteAssembly unsubscribes them.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.SolraLor.Domains;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Runtime.CompilerServices;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// InstanceContextMode.Single makes every client share this one object, and
    /// ConcurrencyMode.Multiple lets their calls run at the same time, so the static fields below
    /// are shared by all concurrent calls; MaxItemsInObjectGraph lifts the serializer's item limit
    /// for returned arrays.
    /// </summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.Single,
                     ConcurrencyMode=ConcurrencyMode.Multiple,
                     AddressFilterMode=AddressFilterMode.Any,
                     MaxItemsInObjectGraph=int.MaxValue)]
    internal sealed class OfflineSetupService :
        ViewSettingsRegistryTree<IOfflineSetupServiceCallback>, IOfflineSetupService
    {
        const string TraceSourceName =
            "TempestDante.IODevice.OfflineSetup.Service.OfflineSetupService";

        /// <summary>
        /// The same name is passed to the base class with this source, so the base class and this
        /// class write to one trace source.
        /// </summary>
        static readonly SeverityTraceSource trace =
            new SeverityTraceSource(TraceSourceName, true);

        /// <summary>
        /// OfflineSetupServiceVersion returns the same value, 1, as a literal rather than through
        /// this constant.
        /// </summary>
        public const int ServiceVersion = 1;
        /// <summary>
        /// Set on the first GetSupportedDeviceClassifications call, so later calls reuse one
        /// delegate for Select instead of converting the method group each time.
        /// </summary>
        static System.Func<DanteDeviceClassification, string> classificationNameSelector;


        /// <summary>
        /// Subscribes to four configurator events; the configurator lives in the shared
        /// dependencies object, so these subscriptions keep this service reachable until
        /// DeleteAssembly removes them.
        /// </summary>
        public OfflineSetupService()
            : base(TraceSourceName, trace)
        {
            Configurator.ConfigurationAdded +=
                new System.EventHandler
                    <ConfigurationEventArgs>(OnConfigurationAdded);

            Configurator.ConfigurationDeleted +=
                new System.EventHandler
                    <ConfigurationEventArgs>(OnConfigurationDeleted);

            Configurator.ConfigurationCollectionChanged +=
                new System.EventHandler(OnConfigurationCollectionChanged);

            Configurator.ConfigurationUpdated +=
                new System.EventHandler
                    <ConfigurationChangeEventArgs>(OnConfigurationUpdated);
        }

        /// <summary>
        /// Removes each handler only when disposing is true, then calls the base implementation in
        /// finally even if an unsubscription throws. Removing with a freshly created delegate works
        /// because delegates compare equal by target and method.
        /// </summary>
        protected override void DeleteAssembly(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    Configurator.ConfigurationAdded -=
                        new System.EventHandler
                            <ConfigurationEventArgs>(OnConfigurationAdded);

                    Configurator.ConfigurationDeleted -=
                        new System.EventHandler
                            <ConfigurationEventArgs>(OnConfigurationDeleted);

                    Configurator.ConfigurationCollectionChanged -=
                        new System.EventHandler(OnConfigurationCollectionChanged);

                    Configurator.ConfigurationUpdated -=
                        new System.EventHandler
                            <ConfigurationChangeEventArgs>(OnConfigurationUpdated);
                }
            }
            finally
            {
                base.DeleteAssembly(disposing);
            }
        }

        /// <summary>
        /// Each of these accessors reads OfflineSetupServiceDependencies.Instance on every use, so
        /// they require the dependencies to have been composed before the first call.
        /// </summary>
        static IConfiguresOfflineDevices Configurator
        {
            get
            {
                return OfflineSetupServiceDependencies.Instance.Configurator;
            }
        }

        public static IAppliesOfflineDevicesSettings SettingsApplier
        {
            get
            {
                return OfflineSetupServiceDependencies.Instance.SettingsApplier;
            }
        }

        static DeviceClassificationsResolver ClassificationsResolver
        {
            get
            {
                return OfflineSetupServiceDependencies.Instance.ClassificationsResolver;
            }
        }

        static DeviceDriverLookup DriverLookup
        {
            get
            {
                return OfflineSetupServiceDependencies.Instance.DriverLookup;
            }
        }

        static SupportedDeviceClassificationsProvider SupportedClassifications
        {
            get
            {
                return OfflineSetupServiceDependencies.Instance.SupportedClassifications;
            }
        }

        /// <summary>
        /// Callers check the result for null and treat null as an unresolved name.
        /// </summary>
        static DanteDeviceClassification ResolveClassification(string classificationName)
        {
            return
                ClassificationsResolver.ResolveNameToClassification(classificationName, true);
        }

        /// <summary>
        /// Without a configuration, returns the first driver found for deviceName; with one,
        /// returns the first driver that configuration's contract accepts. Returns null if no
        /// driver qualifies, including when the lookup returns an empty array.
        /// </summary>
        static DanteDeviceDriver FindDriver(string deviceName,
            ISpecifiesOfflineDevice configuration = null)
        {
            DanteDeviceDriver[] drivers =
                DriverLookup.GetDeviceDrivers(deviceName, true);

            if (configuration == null)
            {
                return
                    drivers.FirstOrDefault();
            }

            return
                drivers.FirstOrDefault(driver =>
                IsContractuallyValid(configuration, driver));
        }

        /// <summary>
        /// If the classification name does not resolve, falls back to the first driver of any
        /// classification; otherwise picks the first driver whose ClearVector equals the resolved
        /// classification. Example: drivers [A, B] where only B matches gives B, while an
        /// unresolvable name gives A.
        /// </summary>
        static DanteDeviceDriver FindDriverOfClassification(string deviceName, string classificationName)
        {
            DanteDeviceDriver[] drivers =
                DriverLookup.GetDeviceDrivers(deviceName, true);

            DanteDeviceClassification classification =
                ResolveClassification(classificationName);

            if (classification == null)
            {
                return
                    drivers.FirstOrDefault();
            }

            return
                drivers.FirstOrDefault(driver =>
                (driver.ClearVector.Equals(classification)));
        }

        /// <summary>
        /// A null result means no configuration is bound to this driver; ReassignOfflineDevice
        /// relies on that to refuse a second assignment.
        /// </summary>
        static ISpecifiesOfflineDevice GetConfigurationOfDriver(DanteDeviceDriver driver)
        {
            return
                Configurator.GetOfflineDeviceConfiguration(driver);
        }

        /// <summary>
        /// When nothing is found, logs a warning naming the caller and the UID and still returns
        /// null, so callers only need to bail out. When callerName is not passed, the compiler
        /// fills it with the calling member's name.
        /// </summary>
        static ISpecifiesOfflineDevice GetConfiguration(ushort uid,
            [CallerMemberName] string callerName = "")
        {
            ISpecifiesOfflineDevice configuration =
                Configurator.GetOfflineDeviceConfiguration(uid);

            if (configuration == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "{0}: configuration {1} not found.",
                    callerName, uid);
            }

            return configuration;
        }

        /// <summary>
        /// Leaves the check to the configuration's contract; DeviceLink and its Contract must be
        /// non-null.
        /// </summary>
        static bool IsContractuallyValid(ISpecifiesOfflineDevice configuration,
            DanteDeviceDriver driver)
        {
            return
                configuration.DeviceLink.Contract
                    .DeviceIsContractuallyValid(driver);
        }

        /// <summary>
        /// Copies the contract's classification name and daisy-chain flag into a new
        /// Classification. It takes capabilities and the host from the linked driver when there is
        /// one and records whether the link has ever resolved.
        /// </summary>
        static OfflineDevice BuildOfflineDevice(ISpecifiesOfflineDevice configuration)
        {
            Classification contractClassification =
                configuration.DeviceLink.Contract.DeviceClassification;

            ushort uid =
                configuration.Uid;

            Classification classification =
                new Classification(contractClassification.Name, contractClassification.IsDaisyChainable);

            Capabilities capabilities =
                GetDeviceCapabilities(configuration);

            // The host is null for an unlinked configuration, in which case the default host ID
            // is passed.
            Host host =
                (configuration.LinkedDevice != null ?
                    configuration.LinkedDevice.TestComponentAndTestStream : null);

            bool hasEverResolved =
                configuration.DeviceLink.HasEverResolved;

            return 
                new OfflineDevice(uid, classification, capabilities, SelectIfNotNull(host, h => h.Address.HostID), hasEverResolved);
        }

        /// <summary>
        /// For a null source, returns default(TResult) without calling the selector: for example 0
        /// for a numeric result or null for a reference type.
        /// </summary>
        static TResult SelectIfNotNull<TSource, TResult>(TSource source,
            System.Func<TSource, TResult> selector) where TSource : class
        {
            return source != null ? selector(source) : default(TResult);
        }

        /// <summary>
        /// Returns null for an unlinked configuration, and OfflineDevice then receives null
        /// capabilities.
        /// </summary>
        public static Capabilities GetDeviceCapabilities(ISpecifiesOfflineDevice configuration)
        {
            DanteDeviceDriver driver =
                configuration.LinkedDevice;

            if (driver == null)
            {
                return null;
            }

            return
                driver.GetCapabilities();
        }

        /// <summary>
        /// Used by the event handlers. It returns null for null arguments or when the UID no longer
        /// has a configuration, and the handlers then send no notification.
        /// </summary>
        static OfflineDevice BuildOfflineDevice(ConfigurationEventArgs e)
        {
            if (e == null)
            {
                return null;
            }

            // If ConfigUId is wider than 16 bits, an unchecked cast keeps only the low 16 bits, so
            // 65537 becomes 1.
            ushort uid =
                (ushort)e.ConfigUId;

            ISpecifiesOfflineDevice configuration =
                GetConfiguration(uid, "BuildOfflineDevice");

            if (configuration == null)
            {
                return null;
            }

            return
                BuildOfflineDevice(configuration);
        }

        int IOfflineSetupService.OfflineSetupServiceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Maps every supported classification to its Name, in the order the provider enumerates
        /// them.
        /// </summary>
        string[] IOfflineSetupService.GetSupportedDeviceClassifications()
        {
            System.Collections.Generic.IEnumerable<DanteDeviceClassification> all =
                SupportedClassifications.AllSupportedDeviceClassifications;

            System.Collections.Generic.IEnumerable
                <DanteDeviceClassification> classifications = all;

            // This lazy set takes no lock; concurrent first calls may each assign a delegate, and
            // any of them maps names the same way.
            if (classificationNameSelector == null)
            {
                classificationNameSelector = GetClassificationName;
            }

            return
                classifications.Select(classificationNameSelector).ToArray();
        }

        /// <summary>
        /// Builds one snapshot per configuration, so an empty configuration set gives an empty
        /// array.
        /// </summary>
        OfflineDevice[] IOfflineSetupService.GetOfflineDevices()
        {
            System.Func<ISpecifiesOfflineDevice, OfflineDevice>
                selector = BuildOfflineDevice;

            return
                Configurator.AllOfflineDeviceConfigurations
                    .Select(selector).ToArray();
        }

        /// <summary>
        /// Returns null with a warning when the name does not resolve, and null without a trace
        /// when the configurator returns no configuration.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateUnassignedOfflineDevice(string classificationName)
        {
            DanteDeviceClassification classification =
                ResolveClassification(classificationName);

            if (classification == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve a valid Dante device classification from \"{0}\".", classificationName);

                return null;
            }

            ISpecifiesOfflineDevice configuration =
                Configurator.CreateConfiguration(classification);

            if (configuration == null)
            {
                return null;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Prepared new unassigned offline device configuration {0}.", configuration);

            return BuildOfflineDevice(configuration);
        }

        /// <summary>
        /// The new configuration is tied to the driver found by FindDriverOfClassification, so a
        /// classification name that does not resolve still yields the first driver for deviceName.
        /// </summary>
        OfflineDevice IOfflineSetupService.CreateAssignedOfflineDevice(
            string deviceName, string classificationName)
        {
            DanteDeviceDriver driver =
                FindDriverOfClassification(deviceName, classificationName);

            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);

                return null;
            }

            ISpecifiesOfflineDevice configuration =
                Configurator.AddDanteDevice(driver);

            if (configuration == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to create a new configuration for Dante device driver: \"{0}\".", deviceName);

                return null;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Prepared new offline device configuration assigned to device driver: {0}.", deviceName);

            return BuildOfflineDevice(configuration);
        }

        /// <summary>
        /// Passes the configurator's result straight through and traces either outcome.
        /// </summary>
        bool IOfflineSetupService.DeleteOfflineDevice(ushort uid)
        {
            if (!Configurator.DeleteConfiguration(uid))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to delete any device configuration with UID {0}.", uid);

                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Deleted device configuration with UID {0}.", uid);

            return true;
        }

        /// <summary>
        /// The checks run in order: the configuration exists, a driver for deviceName passes the
        /// configuration's contract, that driver is not already bound to any configuration, and
        /// then the configurator performs the reassignment. The third check also fails when the
        /// driver is already bound to this same UID.
        /// </summary>
        bool IOfflineSetupService.ReassignOfflineDevice(ushort uid, string deviceName)
        {
            ISpecifiesOfflineDevice configuration =
                GetConfiguration(uid, "ReassignOfflineDevice");

            if (configuration == null)
            {
                return false;
            }

            DanteDeviceDriver driver =
                FindDriver(deviceName, configuration);

            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to resolve \"{0}\" to a Dante device driver.", deviceName);

                return false;
            }

            ISpecifiesOfflineDevice existing =
                GetConfigurationOfDriver(driver);

            if (existing != null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed due to an existing assignment of specified device to offline device configuration at {0}.", existing.Uid);

                return false;
            }

            if (!Configurator.ReassignConfiguration(uid, driver))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to reassign offline device configuration {0}.", configuration.Uid);

                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Reassigned offline device configuration {0}.", configuration.Uid);

            return true;
        }

        /// <summary>
        /// Like DeleteOfflineDevice, returns the configurator's result and traces each outcome.
        /// </summary>
        bool IOfflineSetupService.DeassignOfflineDevice(ushort uid)
        {
            if (!Configurator.DeassignConfiguration(uid))
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "Failed to deassign at UID {0}.", uid);

                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Unmade assignment at {0}.", uid);

            return true;
        }

        /// <summary>
        /// Returns false when the UID has no configuration (GetConfiguration has already traced a
        /// warning); otherwise traces the requested counts and returns true.
        /// </summary>
        bool IOfflineSetupService.ConfigureGenericDeviceConfiguration(
            ushort uid, uint inputCount, uint outputCount)
        {
            ISpecifiesOfflineDevice configuration =
                GetConfiguration(uid, "ConfigureGenericDeviceConfiguration");

            if (configuration == null)
            {
                return false;
            }

            trace.TraceEvent(TraceEventType.Information, 0,
                "Configured configuration {0} with {1} input(s) and {2} output(s).",
                uid, inputCount, outputCount);

            return true;
        }

        /// <summary>
        /// Clients receive HandleNewConfigurationPrepared only when the new configuration can still
        /// be found and built.
        /// </summary>
        void OnConfigurationAdded(object sender, ConfigurationEventArgs e)
        {
            OfflineDevice device =
                BuildOfflineDevice(e);

            if (device == null)
            {
                return;
            }

            // DisconnectDeployment in the base class receives an action that takes one callback;
            // the snapshot is built once and captured for every invocation.
            DisconnectDeployment(
                callback =>
                callback.HandleNewConfigurationPrepared(device));
        }

        /// <summary>
        /// The configuration is already gone, so only its UID, cast to ushort, is forwarded instead
        /// of a snapshot.
        /// </summary>
        void OnConfigurationDeleted(object sender, ConfigurationEventArgs e)
        {
            DisconnectDeployment(callback =>
                callback.HandleConfigurationDeleted((ushort)e.ConfigUId));
        }

        /// <summary>
        /// The event carries no data, so one cached static delegate with no closure serves every
        /// collection-changed broadcast.
        /// </summary>
        void OnConfigurationCollectionChanged(object sender, System.EventArgs e)
        {
            if (collectionUpdatedNotifier == null)
            {
                collectionUpdatedNotifier = NotifyCollectionUpdated;
            }

            DisconnectDeployment(collectionUpdatedNotifier);
        }

        /// <summary>
        /// Subscribed for ConfigurationChangeEventArgs, but it reads only ConfigUId through
        /// BuildOfflineDevice and sends nothing when no snapshot can be built.
        /// </summary>
        void OnConfigurationUpdated(object sender, ConfigurationEventArgs e)
        {
            OfflineDevice device =
                BuildOfflineDevice(e);

            if (device == null)
            {
                return;
            }

            DisconnectDeployment(callback =>
                callback.HandleConfigurationUpdated(device));
        }

        static string GetClassificationName(DanteDeviceClassification classification)
        {
            return classification.Name;
        }

        /// <summary>
        /// Set lazily by OnConfigurationCollectionChanged and shared across all calls.
        /// </summary>
        static System.Action<IOfflineSetupServiceCallback> collectionUpdatedNotifier;

        static void NotifyCollectionUpdated(IOfflineSetupServiceCallback callback)
        {
            callback.HandleCollectionUpdated();
        }

        /// <summary>
        /// Exported to MEF as a ControlStreamRegistryTree. Because its importing constructor
        /// requires OfflineSetupServiceDependencies, MEF builds the dependencies, and so sets their
        /// static Instance, before this host exists.
        /// </summary>
        [Export(typeof(ControlStreamRegistryTree))]
        class OfflineSetupServiceHost : StreamCollectionRegistryTree<OfflineSetupService, IOfflineSetupService>
        {
            [ImportingConstructor]
            OfflineSetupServiceHost(
                [Import] OfflineSetupServiceDependencies dependencies)
            {
            }
        }
    }
}
