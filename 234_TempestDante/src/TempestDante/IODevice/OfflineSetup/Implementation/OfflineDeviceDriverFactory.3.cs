/*
 * Shared MEF factory that turns device settings or a classification into a DanteDeviceDriver
 * through IBuildsDeviceDriversFromSettings, consulting DeviceDriverLookup for drivers that already
 * exist. The settings path reuses and updates a driver the lookup finds for the settings. The
 * classification path first builds settings with a default name that no existing device uses.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// Container for generating device settings etc.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceDriverFactory
    {
        private readonly DeviceDriverLookup deviceLookup;
        private readonly IBuildsDeviceDriversFromSettings driverBuilder;

        /// <summary>
        /// Constructor for MEF.
        /// </summary>
        /// <param name="deviceLookup"></param>
        /// <param name="driverBuilder"></param>
        [ImportingConstructor]
        private OfflineDeviceDriverFactory(DeviceDriverLookup deviceLookup, IBuildsDeviceDriversFromSettings driverBuilder)
        {
            this.driverBuilder = driverBuilder;
            this.deviceLookup = deviceLookup;
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public DanteDeviceDriver GetOrBuildDeviceDriver(DeviceSettings content)
        {
            var device = deviceLookup.GetDeviceDriver(content);
            // When no matching driver exists, a new one is built and no settings are applied
            // separately. When one exists, it is updated in place and the same instance is
            // returned. The bool returned by ApplySettings is not checked.
            if (device == null) return driverBuilder.BuildDeviceDriverFromSettings(content);
            device.ApplySettings(0, content);
            return device;
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        /// <returns></returns>
        public DanteDeviceDriver BuildDeviceDriver(DeviceSettings content)
        {
            return driverBuilder.BuildDeviceDriverFromSettings(content);
        }

        /// <summary>
        /// Convenience method.
        /// </summary>
        /// <param name="classification"></param>
        /// <returns></returns>
        public DanteDeviceDriver BuildDeviceDriver(Classification classification)
        {
            // Only Classification and Name are set, and every other setting keeps the
            // DeviceSettings defaults.
            var name = GetUniqueDefaultName(classification);
            DeviceSettings settings = new DeviceSettings { Classification = classification, Name = name };
            return driverBuilder.BuildDeviceDriverFromSettings(settings);
        }

        private string GetUniqueDefaultName(Classification classification)
        {
            var existingNames = deviceLookup.AllDevices.Select(p => p.Name).ToArray();
            var prefix = classification.DefaultName + "-";
            // Names are formed as DefaultName, a hyphen, then 1, 2, 3 and so on, and the first one
            // not already in use is taken. For example, with DefaultName "Amp" and existing names
            // "Amp-1" and "Amp-3", the candidate "Amp-1" is taken and "Amp-2" is returned. The
            // sequence is lazy, so it stops at the first free name, and matching is exact string
            // equality.
            return Enumerable.Range(1, int.MaxValue).Select(l => prefix + l).First(name => !existingNames.Contains(name));
        }
    }
}
