/*
 * Produces device drivers for offline setup from settings, either by reusing a driver the lookup
 * already knows or by building a new one. Every build goes through BuildDriver, which queues the
 * work on the driver operation queue. The caller is then blocked until the work finishes or ten
 * seconds pass. The overload taking a classification first generates a name that no known driver
 * uses yet.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    using PRIRORA.IODevice;

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;

    using PRIRORA.StatusBarLib;

    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class RegistryTypeToolbarProvider
    {
        private readonly OfflineDeviceDriversBuilder driversBuilder;

        [ImportingConstructor]
        private RegistryTypeToolbarProvider(OfflineDeviceDriversBuilder driversBuilder)
        {
            this.driversBuilder = driversBuilder;
        }

        /// <summary>
        /// Reuses a driver the lookup finds for these settings and applies the settings to it with
        /// local origin. A new driver is built only when none is found.
        /// </summary>
        public DanteDeviceDriver ReplacePage(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");

            var driver = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);

            if (driver != null)
            {
                driver.ApplySettings(DeviceOrigin.Local, deviceSettings);

                return driver;
            }

            return BuildDriver(deviceSettings);
        }

        /// <summary>
        /// Always builds a new driver, even if the lookup already knows one for these settings.
        /// </summary>
        public DanteDeviceDriver ShowNetwork(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");

            return BuildDriver(deviceSettings);
        }

        public DanteDeviceDriver ShowNetwork(
                Classification danteDeviceClassification,
                Capabilities capabilities = null)
        {
            var name = GenerateUniqueName(danteDeviceClassification);

            DeviceSettings deviceSettings;

            // Capabilities force the DanteDeviceSettings subtype. Without them, plain
            // DeviceSettings carry only the classification and the name.
            if (capabilities != null)
            {
                deviceSettings = new DanteDeviceSettings
                                     {
                                             Classification = danteDeviceClassification,
                                             Name = name,
                                             Capabilities = capabilities,
                                         };
            }
            else
            {
                deviceSettings = new DeviceSettings
                                     {
                                             Classification = danteDeviceClassification,
                                             Name = name
                                         };
            }

            return BuildDriver(deviceSettings);
        }

        private DanteDeviceDriver BuildDriver(DeviceSettings deviceSettings)
        {
            var driver = default(DanteDeviceDriver);
            var errorMessage = default(string);
            var builtEvent = new AutoResetEvent(false);
            // The queued action and this caller each release one hold; the last one disposes the event.
            var eventHolders = 2;

            DriverOperationQueue.Instance.EnqueueAction(
                () =>
                    {
                        driver = driversBuilder.BuildDeviceDriverFromSettings(deviceSettings, out errorMessage);
                        builtEvent.Set();
                        if (Interlocked.Decrement(ref eventHolders) == 0)
                        {
                            builtEvent.Dispose();
                        }
                    });

            // Waits up to 10000 ms. After a timeout the queued action may still run later, and the
            // shared counter lets whichever side finishes last dispose the event, so the late Set
            // never meets a disposed event.
            var built = builtEvent.WaitOne(10000);
            if (Interlocked.Decrement(ref eventHolders) == 0)
            {
                builtEvent.Dispose();
            }

            if (!built)
            {
                throw new TimeoutException(
                        "Timed out building a DanteDeviceDriver from " + deviceSettings);
            }

            // A null driver with no error message is returned without any status-bar report, so
            // callers must handle null in both cases.
            if (driver == null && !string.IsNullOrEmpty(errorMessage))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs(
                                string.Format("Unable to build Stagebox Driver '{0}' ({1}): {2}",
                                deviceSettings.Name,
                                deviceSettings.Classification,
                                errorMessage)));
            }

            return driver;
        }

        private string GenerateUniqueName(Classification danteDeviceClassification)
        {
            PriroraAssert.Assert(
                    danteDeviceClassification != null,
                    "danteDeviceClassification != null");

            var existingNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();

            // Tries prefix-1, prefix-2 and so on, and takes the first unused one. With DefaultName
            // X and existing names X-1 and X-3, the result is X-2. The comparison is ordinal and
            // case-sensitive.
            var prefix = danteDeviceClassification.DefaultName + "-";

            return Enumerable.Range(1, int.MaxValue)
                .Select(index => prefix + index)
                .First(candidate => !existingNames.Contains(candidate));
        }
    }
}
