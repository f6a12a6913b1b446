/*
 * Collects the five offline-setup collaborators that MEF imports and exposes them through a static
 * Instance, so the setup service's static members can reach them without imports of their own. The
 * Shared creation policy gives one object per container. The constructor publishes itself to
 * Instance, so Instance stays null until composition first builds it, and any later build would
 * replace it.
 */
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace TempestDante.IODevice.OfflineSetup.Service
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(SymbolContextStubLoader))]
    internal sealed class OfflineSetupServiceDependencies : SymbolContextStubLoader
    {
        private readonly IConfiguresOfflineDevices configurator;
        private readonly IAppliesOfflineDevicesSettings settingsApplier;
        private readonly DeviceClassificationsResolver classificationsResolver;
        private readonly DeviceDriverLookup driverLookup;
        private readonly SupportedDeviceClassificationsProvider supportedClassifications;
        /// <summary>
        /// Written only by the constructor through Instance's private setter.
        /// </summary>
        static OfflineSetupServiceDependencies instance;

        /// <summary>
        /// MEF calls this private constructor and supplies each import; the values are stored
        /// unchanged and exposed through read-only properties.
        /// </summary>
        [ImportingConstructor]
        private OfflineSetupServiceDependencies(
            [Import] IConfiguresOfflineDevices configurator,
            [Import] IAppliesOfflineDevicesSettings settingsApplier,
            [Import] DeviceClassificationsResolver classificationsResolver,
            [Import] DeviceDriverLookup driverLookup,
            [Import] SupportedDeviceClassificationsProvider supportedClassifications)
        {
            // Published first, before the fields are assigned, so any object built later by the
            // same composition already finds Instance set.
            Instance = this;
            this.configurator = configurator;
            this.settingsApplier = settingsApplier;
            this.classificationsResolver = classificationsResolver;
            this.driverLookup = driverLookup;
            this.supportedClassifications = supportedClassifications;
        }

        public static OfflineSetupServiceDependencies Instance
        {
            get
            {
                return instance;
            }

            private set
            {
                instance = value;
            }
        }

        public IConfiguresOfflineDevices Configurator
        {
            get
            {
                return configurator;
            }
        }

        public IAppliesOfflineDevicesSettings SettingsApplier
        {
            get
            {
                return settingsApplier;
            }
        }

        public DeviceClassificationsResolver ClassificationsResolver
        {
            get
            {
                return classificationsResolver;
            }
        }

        public DeviceDriverLookup DriverLookup
        {
            get
            {
                return driverLookup;
            }
        }

        public SupportedDeviceClassificationsProvider SupportedClassifications
        {
            get
            {
                return supportedClassifications;
            }
        }
    }
}
