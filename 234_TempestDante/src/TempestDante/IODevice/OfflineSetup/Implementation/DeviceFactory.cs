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

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
#pragma warning disable 169

    /// <summary>
    /// Uses the <see cref="OfflineDeviceDriversBuilder"/> to build offline devices.
    /// Generates unique names when necessary.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DeviceFactory
    {
        readonly OfflineDeviceDriversBuilder offlineDeviceDriversBuilder;


        [ImportingConstructor]
        DeviceFactory(OfflineDeviceDriversBuilder offlineDeviceDriversBuilder)
        {
            this.offlineDeviceDriversBuilder = offlineDeviceDriversBuilder;
        }


        /// <summary>
        /// Reuses an already registered driver for these settings, applying the settings to it, and
        /// only builds a new one when the lookup finds none.
        /// </summary>
        public DanteDeviceDriver AddCommand(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");

            // if it will work, don't build it, what we have will do
            var danteDevice = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);

            if (danteDevice != null)
            {
                danteDevice.ApplySettings(DeviceApplyMode.Normal, deviceSettings);
                return danteDevice;
            }

            // Returns null when the build fails; callers must handle that.
            return BuildOnQueueThread(deviceSettings);
        }

        public DanteDeviceDriver CheckComponent(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
            // Always builds, even if a driver for these settings already exists.
            return BuildOnQueueThread(deviceSettings);
        }

        public DanteDeviceDriver CheckComponent(Classification classification, Capabilities capabilities = null)
        {
            // The name is generated before the settings exist, so it only avoids names of devices
            // already in the lookup, not other drivers being built at the same time.
            var name = GenerateUniqueName(classification);

            DeviceSettings deviceSettings;

            // Capabilities are only carried by DanteDeviceSettings, so their presence decides
            // which settings type is built.
            if (capabilities != null)
            {
                deviceSettings = new DanteDeviceSettings()
                {
                    Classification = classification,
                    Name = name,
                    Capabilities = capabilities
                };
            }
            else
            {
                deviceSettings = new DeviceSettings()
                {
                    Classification = classification,
                    Name = name
                };
            }

            return BuildOnQueueThread(deviceSettings);
        }

        DanteDeviceDriver BuildOnQueueThread(DeviceSettings deviceSettings)
        {
            // Use a separate thread to build the driver because the DanteDevice constructor raises the new
            // DeviceDriverLookup.DevicesAdded event.  This happens in the same thread that queries information from the
            // device, and must happen on another thread or deadlock can result.
            DanteDeviceDriver danteDeviceDriver = null;

            // synchronous operation performed by the queue thread
            String errorMessage = null;
            // Captured variables are written on the queue thread and read here only after the
            // event is set, so the wait orders the write before the read.
            Action performOnQueueThread = () =>
            {
                danteDeviceDriver = offlineDeviceDriversBuilder.BuildDeviceDriverFromSettings(deviceSettings, out errorMessage);
            };

            // used to wait for performOnQueueThread while it executes on the queue thread
            var actionInvocationDetails = new AutoResetEvent(false);
            // whichever of the queue thread and this thread is done with the event second disposes it
            Int32 finishedCount = 0;

            // build danteDeviceDriver on a queue thread
            DriverOperationQueue.Instance.EnqueueAction(() =>
            {
                performOnQueueThread();
                // Set only after the build returns; if the build throws, the event is never set
                // and the caller times out after 10 seconds.
                actionInvocationDetails.Set();
                if (Interlocked.Increment(ref finishedCount) == 2)
                    actionInvocationDetails.Dispose();
            });

            // wait for danteDeviceDriver to be built by the queue thread - 10 seconds should be plenty
            Boolean timedOut = !actionInvocationDetails.WaitOne(10000);
            if (Interlocked.Increment(ref finishedCount) == 2)
                actionInvocationDetails.Dispose();

            // On timeout the queued action may still run later and build a driver that this call
            // no longer returns.
            if (timedOut)
            {
                throw new TimeoutException("Timed out building a DanteDeviceDriver from " + deviceSettings);
            }

            // A null driver with no error message is returned silently, without a status bar
            // message.
            if (danteDeviceDriver == null && !String.IsNullOrEmpty(errorMessage))
            {
                StatusBar.SendErrorMessage(new ErrorMsgEventArgs(String.Format("Unable to build Stagebox Driver '{0}' ({1}): {2}",
                    deviceSettings.Name, deviceSettings.Classification, errorMessage)));
            }

            return danteDeviceDriver;
        }

        String GenerateUniqueName(Classification classification)
        {
            PriroraAssert.Assert(classification != null, "danteDeviceClassification != null");

            // all existing device names
            var allDefaultNames = DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).ToArray();

            // generate a unique name
            var prefix = classification.DefaultName + "-";

            // Picks the lowest free suffix, e.g. existing "Box-1" and "Box-3" give "Box-2".
            // Comparison is exact and case-sensitive.
            return Enumerable.Range(1, Int32.MaxValue)
                             .Select(index => prefix + index)
                             .First(candidate => !allDefaultNames.Contains(candidate));
        }
    }

#pragma warning restore 169
}
