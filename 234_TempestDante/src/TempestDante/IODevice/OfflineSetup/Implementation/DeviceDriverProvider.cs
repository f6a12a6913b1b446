/*
 * Supplies device drivers for offline setup. It either reuses a driver already held by the shared
 * DeviceDriverLookup or builds one through the injected builder, and it can make a free default
 * name from a classification. It is a shared export, so all importers get one instance.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceDriverProvider
    {
        private readonly IBuildsDeviceDriversFromSettings deviceDriverBuilder;

        [ImportingConstructor]
        private DeviceDriverProvider(IBuildsDeviceDriversFromSettings deviceDriverBuilder)
        {
            this.deviceDriverBuilder = deviceDriverBuilder;
        }

        public DanteDeviceDriver GetOrBuildDeviceDriver(DeviceSettings settings)
        {
            // The lookup is queried with the incoming settings; a null result means no existing
            // driver matches, and a new one is built.
            var existingDevice = DeviceDriverLookup.Instance.GetDeviceDriver(settings);
            if (existingDevice == null)
            {
                return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
            }
            // The existing driver gets the settings applied, but the bool that ApplySettings
            // returns is discarded, so this driver is returned even when the apply fails.
            existingDevice.ApplySettings(0, settings);
            return existingDevice;
        }

        public DanteDeviceDriver BuildDeviceDriver(DeviceSettings settings)
        {
            // Goes straight to the builder and does not consult DeviceDriverLookup, unlike
            // GetOrBuildDeviceDriver.
            return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }
        public DanteDeviceDriver BuildDeviceDriver(PRIRORA.NetworkTypes.IODevice.Classification classification)
        {
            var name = GetFirstAvailableName(classification);
            var settings = new DeviceSettings
            {
                Classification = classification,
                Name = name
            };
            return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }
        private string GetFirstAvailableName(PRIRORA.NetworkTypes.IODevice.Classification classification)
        {
            var existingNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();
            var prefix = classification.DefaultName + "-";
            // Counts up from 1 and returns the first "DefaultName-index" not used by any current
            // device, compared case-sensitively; e.g. with devices named X-1 and X-2 and default
            // name X, it returns X-3, and with a gap (X-2 only) it returns X-1.
            return Enumerable.Range(1, int.MaxValue)
                .Select(index => string.Concat(prefix, index))
                .First(name => !existingNames.Contains(name));
        }
    }
}
