/*
 * Shared MEF part that produces Dante device drivers from settings or from a classification,
 * handing construction to the imported IBuildsDeviceDriversFromSettings builder.
 * GetOrBuildDeviceDriver first asks the global DeviceDriverLookup for a matching driver and reuses
 * it. Both BuildDeviceDriver overloads always build a new driver.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.NetworkTypes.IODevice;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class OfflineDeviceDriverFactory
    {
        private readonly IBuildsDeviceDriversFromSettings deviceDriverBuilder;

        [ImportingConstructor]
        private OfflineDeviceDriverFactory(IBuildsDeviceDriversFromSettings deviceDriverBuilder)
        {
            this.deviceDriverBuilder = deviceDriverBuilder;
        }

        public DanteDeviceDriver GetOrBuildDeviceDriver(DeviceSettings settings)
        {
            DanteDeviceDriver danteDeviceDriver = DeviceDriverLookup.Instance.GetDeviceDriver(settings);
            if (danteDeviceDriver == null)
            {
                return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
            }

            // A reused driver gets the settings applied in place, and the bool result of
            // ApplySettings is not checked.
            danteDeviceDriver.ApplySettings(0, settings);

            return danteDeviceDriver;
        }

        public DanteDeviceDriver BuildDeviceDriver(DeviceSettings settings)
        {
            return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }

        public DanteDeviceDriver BuildDeviceDriver(Classification classification)
        {
            string name = GenerateUniqueName(classification);
            DeviceSettings settings = new DeviceSettings { Classification = classification, Name = name };

            return deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }

        private string GenerateUniqueName(Classification classification)
        {
            // Names are read once from every driver known to the lookup, so uniqueness holds only
            // against that snapshot.
            string[] existingNames =
                DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();

            string prefix = classification.DefaultName + "-";
            // Tries prefix-1, prefix-2 and so on: with DefaultName Amp and existing names Amp-1
            // and Amp-2, the result is Amp-3.
            return Enumerable.Range(1, int.MaxValue).Select(index => prefix + index)
                             .First(candidate => !existingNames.Contains(candidate));
        }
    }
}
