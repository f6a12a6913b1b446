/*
 * Keeps a static registry of device detectors. Each read of ConfiguredDevices merges every
 * registered detector's devices into a new set, so a device reported by several detectors appears
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.DualDomainRouting.Reporting
{
    public static class ConfiguredDevicesReporter
    {
        private static readonly List<ConfiguredDeviceDetector> _configuredDeviceDetectors = new List<ConfiguredDeviceDetector>();
        
        public static void RegisterConfiguredDeviceDetectors(ConfiguredDeviceDetector configuredDeviceDetector)
        {
            // Registering the same detector twice keeps both entries, and the merged set still
            // collapses their duplicates.
            _configuredDeviceDetectors.Add(configuredDeviceDetector);
        }

        public static HashSet<DanteDeviceDriver> ConfiguredDevices
        {
            get { return new HashSet<DanteDeviceDriver>(_configuredDeviceDetectors.SelectMany(configuredDeviceDetector => configuredDeviceDetector.ConfiguredDevices)); }
        }
    }
}
