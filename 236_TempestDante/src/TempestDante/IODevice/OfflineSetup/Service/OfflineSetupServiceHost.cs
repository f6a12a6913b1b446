using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.UtilsLib.Composition;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    /// <summary>
    /// Composes and hosts the offline Dante device configuration management services.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export, Export(typeof(IServerBootstrapComponent))]
    internal sealed class OfflineSetupServiceHost : IServerBootstrapComponent
    {
        #region Fields

        /// <summary>
        /// The singleton instance of this service host singleton.
        /// </summary>
        private static OfflineSetupServiceHost instance;

        /// <summary>
        /// The offline Dante device configuration manager.
        /// </summary>
        private readonly IConfiguresOfflineDevices configurationManager;

        /// <summary>
        /// The offline Dante device configuration settings manager.
        /// </summary>
        private readonly IAppliesOfflineDevicesSettings settingsManager;

        /// <summary>
        /// The Dante device drivers resolver.
        /// </summary>
        private readonly DeviceClassificationsResolver classificationsResolver;

        /// <summary>
        /// The Dante device driver lookup.
        /// </summary>
        private readonly DeviceDriverLookup driverLookup;

        /// <summary>
        /// The source of supported Dante device classifications.
        /// </summary>
        private readonly SupportedDeviceClassificationsProvider supportedClassificationsProvider;

        #endregion



        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="OfflineSetupServiceHost"/>
        /// instance with the specified offline device configuration collection
        /// and offline setup management implementation instance(s).
        /// </summary>
        /// <param name="configurationManager">
        /// The application's offline Dante device configuration manager.
        /// </param>
        /// <param name="settingsManager">
        /// The application's offline device configuration settings manager..
        /// </param>
        /// <param name="classificationsResolver">
        /// A provider of Dante device classifications and names.
        /// </param>
        /// <param name="driverLookup">
        /// A resolver of Dante device drivers given minimal lookup specifications.
        /// </param>
        /// <param name="supportedClassificationsProvider">
        /// A generator of Dante device classifications based on a set limitation.
        /// </param>
        [ImportingConstructor]
        private OfflineSetupServiceHost([Import] IConfiguresOfflineDevices configurationManager,
                                        [Import] IAppliesOfflineDevicesSettings settingsManager,
                                        [Import] DeviceClassificationsResolver classificationsResolver,
                                        [Import] DeviceDriverLookup driverLookup,
                                        [Import] SupportedDeviceClassificationsProvider supportedClassificationsProvider)
        {
            // The constructor publishes this instance before its fields are set, so any reader of
            // Instance racing with composition could see null components; every static accessor on
            // OfflineSetupService reads through Instance, so this host must be composed before the
            // first service call.
            Instance = this;
            // These references are readonly and never replaced, so the getters below always return
            // the components imported at construction.
            this.configurationManager = configurationManager;
            this.settingsManager = settingsManager;
            this.classificationsResolver = classificationsResolver;
            this.driverLookup = driverLookup;
            this.supportedClassificationsProvider = supportedClassificationsProvider;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the singleton instance of this class.
        /// </summary>
        public static OfflineSetupServiceHost Instance
        {
            // Returns null until MEF has run the importing constructor; the last host constructed
            // wins, and the Shared creation policy is what keeps that to one per container.
            get { return instance; }
            // The setter is private so only the importing constructor can publish the instance.
            private set { instance = value; }
        }

        /// <summary>
        /// Gets the host's configuration manager component.
        /// </summary>
        public IConfiguresOfflineDevices ConfigurationManager
        {
            // The service reaches this through the static Instance rather than by import, because
            // WCF creates the service itself and MEF does not compose it.
            get { return configurationManager; }
        }

        /// <summary>
        /// Gets the host's configuration settings manager component.
        /// </summary>
        public IAppliesOfflineDevicesSettings SettingsManager
        {
            get { return settingsManager; }
        }

        /// <summary>
        /// Gets the classifications resolver.
        /// </summary>
        public DeviceClassificationsResolver ClassificationsResolver
        {
            get { return classificationsResolver; }
        }

        /// <summary>
        /// Gets the name resolver.
        /// </summary>
        public DeviceDriverLookup DriverLookup
        {
            // This lookup is what turns a client-supplied device name into candidate drivers for
            // create and reassign.
            get { return driverLookup; }
        }

        /// <summary>
        /// Gets the source of supported device classifications.
        /// </summary>
        public SupportedDeviceClassificationsProvider SupportedClassificationsProvider
        {
            // This supplies the names the service returns from GetSupportedDeviceClassifications.
            get { return supportedClassificationsProvider; }
        }

        #endregion
    }
}
