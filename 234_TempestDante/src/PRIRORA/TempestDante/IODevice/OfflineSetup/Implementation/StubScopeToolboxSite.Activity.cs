/*
 * Finds or builds Dante device drivers for offline setup. FindStore reuses a driver already known
 * to DeviceDriverLookup, applying the given settings to it. It builds a new one only when none is
 * found. Both BuildAssistant overloads always build, and the classification overload first invents
 * a name unused by any known device. Every build runs on DriverOperationQueue while the calling
 * thread blocks for up to ten seconds. The build error, if any, is shown on the status bar.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubScopeToolboxSite
    {
        private readonly OfflineDeviceDriversBuilder builder;

        [ImportingConstructor]
        private StubScopeToolboxSite(OfflineDeviceDriversBuilder builder)
        {
            this.builder = builder;
        }

        #region public methods

        public DanteDeviceDriver FindStore(DeviceSettings deviceSettings)
        {
            // Null settings are a broken precondition, and the assertion is the only guard before
            // the lookup.
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");

            var driver = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);
            if (driver != null)
            {
                driver.ApplySettings(0, deviceSettings);
                return driver;
            }
            return BuildDriver(deviceSettings);
        }

        public DanteDeviceDriver BuildAssistant(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
            return BuildDriver(deviceSettings);
        }


        public DanteDeviceDriver BuildAssistant(Classification classification, Capabilities capabilities = null)
        {
            // The name is picked before the driver exists, so two builds for the same
            // classification close together could pick the same name.
            var name = GenerateUniqueName(classification);

            DeviceSettings settings;
            // Capabilities decide the settings type: with them the settings are
            // DanteDeviceSettings carrying those capabilities, without them plain DeviceSettings.
            if (capabilities != null)
            {
                settings = new DanteDeviceSettings()
                    {
                        Classification = classification,
                        Name = name,
                        Capabilities = capabilities,
                    };
            }
            else
            {
                settings = new DeviceSettings()
                    {
                        Classification = classification,
                        Name = name,
                    };
            }

            return BuildDriver(settings);
        }

        #endregion

        #region private methods

        private DanteDeviceDriver BuildDriver(DeviceSettings deviceSettings)
        {
            // The event is the handoff between the queue's thread and the caller: the queued
            // action stores the driver and error message in the captured locals and then signals.
            var driverBuilt = new System.Threading.AutoResetEvent(false);
            DanteDeviceDriver driver = null;
            string errorMessage = null;

            DriverOperationQueue.Instance.EnqueueAction(() =>
                {
                    driver = builder.BuildDeviceDriverFromSettings(deviceSettings, out errorMessage);
                    try
                    {
                        // If the caller has already timed out and disposed the event, Set throws
                        // ObjectDisposedException, which is caught so a late build does not fault
                        // the queue.
                        driverBuilt.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The waiting side has already given up and released the event.
                    }
                });

            // The wait is 10000 ms, ten seconds. The event is disposed right after the wait in
            // both cases, which is why the queued action must tolerate a disposed event.
            var signalled = driverBuilt.WaitOne(10000);
            driverBuilt.Dispose();
            if (!signalled)
            {
                // On timeout the caller gets an exception, but the queued build may still finish
                // later, and its driver is then not returned to anyone.
                throw new TimeoutException("Timed out building a DanteDeviceDriver from " + deviceSettings);
            }

            // A null driver with a non-empty error message is shown as a long popup error. A null
            // driver with no message is returned without any report.
            if (driver == null && !String.IsNullOrEmpty(errorMessage))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs(String.Format("Unable to build Stagebox Driver '{0}' ({1}): {2}", deviceSettings.Name, deviceSettings.Classification, errorMessage),
                                                                 MsgAssignerArgs.StatusMessageDuration.LongPopupMessage));
            }

            return driver;
        }

        private string GenerateUniqueName(Classification classification)
        {
            PriroraAssert.Assert(classification != null, "danteDeviceClassification != null");

            var existingNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();
            var prefix = classification.DefaultName + "-";

            // The candidates run prefix-1, prefix-2 and so on, and the first one not in use is
            // returned. For example, with the prefix "X-" and the existing names "X-1" and "X-3",
            // the scan rejects "X-1" and returns "X-2".
            return Enumerable.Range(1, int.MaxValue).Select(index => prefix + index.ToString()).First(name => !existingNames.Contains(name));
        }
        #endregion
    }
}
