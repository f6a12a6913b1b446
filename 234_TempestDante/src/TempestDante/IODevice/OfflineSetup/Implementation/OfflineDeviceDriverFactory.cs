using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System.Threading;
using System.Runtime.ExceptionServices;

namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OfflineDeviceDriverFactory
    {
        #region Constructor

        [ImportingConstructor]
        private OfflineDeviceDriverFactory(OfflineDeviceDriversBuilder builder)
        {
            _builder = builder;
        }

        #endregion // Constructor

        #region Internal Methods

        /// <summary>
        /// Reuses a driver already known for these settings and reapplies the settings to it; a new
        /// one is built only when none is found.
        /// </summary>
        public DanteDeviceDriver GetOrCreateDanteDevice(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
            var danteDeviceDriver = DeviceDriverLookup.Instance.GetDeviceDriver(deviceSettings);
            if (danteDeviceDriver != null)
            {
                // Zero is passed as the expected audio format, as it is for every settings apply
                // in these files.
                danteDeviceDriver.ApplySettings(expectedAudioFormat: 0, settings: deviceSettings);
                return danteDeviceDriver;
            }

            return BuildDanteDevice(deviceSettings);
        }

        public DanteDeviceDriver CreateDanteDevice(DeviceSettings deviceSettings)
        {
            PriroraAssert.Assert(deviceSettings != null, "deviceSettings != null");
            return BuildDanteDevice(deviceSettings);
        }

        public DanteDeviceDriver CreateDanteDevice(Classification danteDeviceClassification)
        {
            // Gives the new device a name that no existing device uses yet.
            var name = GetNameForDanteDeviceClassification(danteDeviceClassification);
            var deviceSettings = new DeviceSettings
            {
                Classification = danteDeviceClassification,
                Name = name
            };
            return BuildDanteDevice(deviceSettings);
        }

        #endregion // Internal Methods

        #region Private Methods

        /// <summary>
        /// Building runs on the driver operation queue, and the caller blocks until that work
        /// finishes.
        /// </summary>
        private DanteDeviceDriver BuildDanteDevice(DeviceSettings deviceSettings)
        {
            DanteDeviceDriver danteDeviceDriver = null;
            Exception buildError = null;
            var built = new AutoResetEvent(initialState: false);

            DriverOperationQueue.Instance.EnqueueAction(() =>
            {
                try
                {
                    danteDeviceDriver = _builder.BuildDeviceDriverFromSettings(deviceSettings);
                }
                catch (Exception ex)
                {
                    buildError = ex;
                }
                finally
                {
                    built.Set();
                }
            });


            // Waits at most 10000 ms, which is 10 seconds; calling this from the queue's own
            // thread would always reach the timeout.
            if (!built.WaitOne(10000))
            {
                throw new System.TimeoutException("Timed out building a DanteDeviceDriver from " + deviceSettings);
            }

            built.Dispose();
            if (buildError != null)
            {
                ExceptionDispatchInfo.Capture(buildError).Throw();
            }

            return danteDeviceDriver;
        }


        /// <summary>
        /// Names are the default name plus a dash and the first free number; with existing names
        /// this returns X-2.
        /// </summary>
        private string GetNameForDanteDeviceClassification(Classification danteDeviceClassification)
        {
            PriroraAssert.Assert(danteDeviceClassification != null, "danteDeviceClassification != null");

            var deviceNames = DeviceDriverLookup.Instance.AllDevices.Select(x => x.Name).ToArray();
            var nameStem = danteDeviceClassification.DefaultName + "-";

            // The range starts at 1 and never gives up early, so the only limit is Int32.MaxValue.
            return Enumerable.Range(start: 1, count: Int32.MaxValue)
                             .Select(nameNumber => nameStem + nameNumber)
                             .First(x => !deviceNames.Contains(x));
        }
        #endregion // Private Methods

        #region Fields

        private readonly OfflineDeviceDriversBuilder _builder;

        #endregion // Fields
    }
}
