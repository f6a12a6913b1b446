/*
 * Process-wide singleton host for Dante devices: it is created lazily, accepts attachments and
 * starts online, reports id 0, names each device after its driver, and gives each device a hosting
 * index by taking the lowest value no hosted device already uses.
 */
using System;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    public sealed class DevicesHost : PRIRORA.IODevice.DevicesHost
    {
        private DevicesHost()
        {
            this.AcceptsAttachments = true;
            NetworkStatus = SolraLor.NetworkStatus.Online;
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor at most once,
        /// even when Instance is first read from several threads.
        /// </summary>
        private static readonly Lazy<DevicesHost> LazyInstance = new Lazy<DevicesHost>(() => new DevicesHost());

        public static DevicesHost Instance { get { return LazyInstance.Value; } }

        public void RegisterSupportedClassification(DanteDeviceClassification classification)
        {
            // Null and already-listed classifications are ignored, so repeated registration leaves
            // a single entry.
            if (classification is null || this.SupportedClassifications.Contains(classification))
                return;
            this.AddSupportedClassification(classification);
        }

        public override int Id
        {
            get { return 0; }
        }

        public override string BuildDeviceName(PRIRORA.IODevice.DeviceDriverBase deviceDriver)
        {
            return deviceDriver.Name;
        }

        /// <summary>
        /// Generates a value that uniquely indexes a device on this DevicesHost.
        /// </summary>
        /// <returns>True if a valid index was generated.</returns>
        public bool GenerateHostingIndex(out ushort hostingIndex)
        {
            // Candidates run from 0 to 65534 in order, and First stops at the first free one. With
            // hosted indexes 0, 1 and 3 the result is 2. With no hosted devices it is 0. If all
            // candidates are taken, First throws InvalidOperationException.
            hostingIndex =
                (from index in Enumerable.Range(0, ushort.MaxValue)
                 select (ushort)index)
                .First(
                        IsHostingIndexFree
                );
            return true;
        }

        public override string ToString()
        {
            return "Dante";
        }

        private bool IsHostingIndexFree(ushort hostingIndex)
        {
            #region Query Expression

            return this.HostedDevices
                .All(device => device.IndexOnHost != hostingIndex);

            #endregion
        }
    }
}
