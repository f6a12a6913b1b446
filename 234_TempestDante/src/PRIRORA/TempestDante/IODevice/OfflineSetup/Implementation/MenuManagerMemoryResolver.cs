/*
 * Gets device drivers for offline setup, either from the existing lookup or by building new ones
 * from settings. LoadEditor reuses a driver the lookup already knows and reapplies the settings to
 * it, building one only when none is found. Both CopyResource overloads always build a new driver,
 * and the classification overload first picks a name that no device in the lookup uses.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuManagerMemoryResolver
    {
        readonly DeviceDriverLookup __deviceDriverLookup;
        readonly IBuildsDeviceDriversFromSettings __deviceDriverBuilder;

        [ImportingConstructor]
        MenuManagerMemoryResolver(
            DeviceDriverLookup deviceDriverDatabase,
            IBuildsDeviceDriversFromSettings deviceDriverBuilder
            )
        {
            __deviceDriverBuilder = deviceDriverBuilder;
            __deviceDriverLookup = deviceDriverDatabase;
        }


        public DanteDeviceDriver LoadEditor(DeviceSettings settings)
        {
            var device = __deviceDriverLookup.GetDeviceDriver(settings);
            // A freshly built driver is returned as built. Settings are reapplied only to a reused
            // driver, and the result of ApplySettings is ignored.
            if (device == null)
                return __deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);

            device.ApplySettings(0, settings);

            return device;
        }

        public DanteDeviceDriver CopyResource(DeviceSettings settings)
        {
            return __deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }


        public DanteDeviceDriver CopyResource(Classification classification)
        {
            var initialName = GenerateDeviceName(classification);

            var settings = new DeviceSettings {
                Classification  = classification,
                Name            = initialName
            };

            return __deviceDriverBuilder.BuildDeviceDriverFromSettings(settings);
        }

        string GenerateDeviceName(Classification forClassification)
        {
            var nameBase        = forClassification.DefaultName + '-';
            // The names are collected once, so the search below checks against a fixed array.
            var allDeviceNames  = __deviceDriverLookup.AllDevices.Select(item => item.Name).ToArray();
            
            // Tries DefaultName-1, DefaultName-2 and so on, and takes the first free one. For
            // example, with Amp-1 and Amp-2 taken, Amp-3 is returned.
            var deviceConfigName = Enumerable
                .Range(1, int.MaxValue)
                .Select(number => nameBase + number)
                .First(generatedName => !allDeviceNames.Contains(generatedName));

            return deviceConfigName;
        }
    }
}
