namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    ///   Provides device driver instances that are built from device settings.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "MEF instantiated.")]
    [Export]
    [PartCreationPolicy (CreationPolicy.Shared)]
    internal sealed class DeviceDriverFactory
    {
        [ImportingConstructor]
        private DeviceDriverFactory (IBuildsDeviceDriversFromSettings driverBuilder)
        {
            this.driverBuilder = driverBuilder;
        }

        /// <summary>
        ///   Applies the specified device settings on a device driver instance that corresponds to target device.
        /// </summary>
        /// <param name="settings">Device settings to apply.</param>
        /// <returns>Device Driver after applying settings to it.</returns>
        public DanteDeviceDriver ApplySettingsToDeviceDriver (DeviceSettings settings)
        {
            // An existing driver for these settings is reused and updated in place. A new driver
            // is built only when the lookup finds none.
            DanteDeviceDriver deviceDriver = DeviceDriverLookup.Instance.GetDeviceDriver (settings);

            if (deviceDriver == null)
            {
                return this.driverBuilder.BuildDeviceDriverFromSettings (settings);
            }

            // The return value of ApplySettings is ignored, so a failed apply still returns the
            // existing driver.
            deviceDriver.ApplySettings (0, settings);
            return deviceDriver;
        }

        /// <summary>
        ///   Constructs a device driver instance for the target device request.
        /// </summary>
        /// <returns>Device driver instance.</returns>
        public DanteDeviceDriver CreateDeviceDriver (DeviceSettings settings)
        {
            return this.driverBuilder.BuildDeviceDriverFromSettings (settings);
        }

        /// <summary>
        ///   Constructs a device driver instance.
        /// </summary>
        /// <returns>Device driver instance.</returns>
        public DanteDeviceDriver CreateDeviceDriver (Classification classification)
        {
            // The name has to be unique across every device the lookup knows about, not only
            // offline ones.
            string name = this.CreateUniqueName (classification);

            DeviceSettings settings = new DeviceSettings
            {
                Classification = classification,
                Name = name
            };

            return this.driverBuilder.BuildDeviceDriverFromSettings (settings);
        }

        private string CreateUniqueName (Classification classification)
        {
            // The existing names are snapshotted once. Two calls that run concurrently could pick
            // the same name.
            string[] existingNames = DeviceDriverLookup.Instance.AllDevices.Select (device => device.Name).ToArray ();
            string namePrefix = classification.DefaultName + "-";

            // This probes prefix-1, prefix-2 and so on, returning the first free one. If "Amp-1"
            // and "Amp-3" exist, the result is "Amp-2". Each probe is a linear scan, so the cost
            // grows with the device count.
            return Enumerable
               .Range (1, int.MaxValue)
               .Select (index => namePrefix + index)
               .First (probeName => !existingNames.Contains (probeName));
        }

        private readonly IBuildsDeviceDriversFromSettings driverBuilder;
    }
}
