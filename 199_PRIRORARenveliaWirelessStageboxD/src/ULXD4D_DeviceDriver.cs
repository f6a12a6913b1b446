using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>Device driver for the Renvelia ULXD4D device.</summary>
    // ReSharper disable once InconsistentNaming
    [DeviceClassification("ULXD4D")]
    // ReSharper disable once InconsistentNaming
    [DeviceSpecification(2, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = false)]
    public class ULXD4D_DeviceDriver : ULXD_DeviceDriver
    {
        /// <summary>Constructor.</summary>
        ///
        /// <param name="host">      The host.</param>
        /// <param name="indexOnHost">Zero-based index of the on host.</param>
        private ULXD4D_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {}

        /// <summary>Source for the trace.</summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
                                                                  "ULXD4D.Driver.DeviceDriver");

        /// <summary>Source for the information trace.</summary>
        private static readonly SeverityTraceSource _infoTrace = new SeverityTraceSource(
                                                                     "ULXD4D.Driver.DeviceDriver(info)",
                                                                     SourceLevels.Information);

        /// <summary>Gets the trace.</summary>
        ///
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace => _trace;

        /// <summary>Gets the information trace.</summary>
        ///
        /// <value>The information trace.</value>
        public override SeverityTraceSource InfoTrace => _infoTrace;

        /// <summary>Device driver factory for the ULXD4D_DeviceDriver device.</summary>
        internal sealed class ContextSetDriveConverter : DeviceDriverFactory
        {
            /// <summary>The device classification.</summary>
            private readonly DanteDeviceClassification _deviceClassification;

            /// <summary>Constructor.</summary>
            ///
            /// <param name="deviceClassification">The device classification.</param>
            internal ContextSetDriveConverter(ULXD4D_DeviceClassification deviceClassification)
            {
                // Typed as the ULXD4D classification so this factory cannot be paired with another
                // model.
                _deviceClassification = deviceClassification;
            }

            /// <summary>Gets the device classification.</summary>
            ///
            /// <value>The device classification.</value>
            public override DanteDeviceClassification DeviceClassification => _deviceClassification;

            /// <summary>Gets the type of the device.</summary>
            ///
            /// <value>The type of the device.</value>
            public override Type DeviceType => typeof(ULXD4D_DeviceDriver);

            /// <summary>Creates a device.</summary>
            ///
            /// <param name="host">      The host.</param>
            /// <param name="indexOnHost">Zero-based index of the on host.</param>
            ///
            /// <returns>The new device.</returns>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                // The driver constructor is private, so this factory is the only way to create
                // one.
                return new ULXD4D_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
