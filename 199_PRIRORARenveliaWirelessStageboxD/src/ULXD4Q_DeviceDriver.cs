using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>Device driver for the Renvelia ULXD4Q device.</summary>
    // ReSharper disable once InconsistentNaming
    [DeviceClassification("ULXD4Q")]
    // ReSharper disable once InconsistentNaming
    [DeviceSpecification(4, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = false)]
    public class ULXD4Q_DeviceDriver : ULXD_DeviceDriver
    {
        /// <summary>Constructor.</summary>
        ///
        /// <param name="host">      The host.</param>
        /// <param name="indexOnHost">Zero-based index of the on host.</param>
        private ULXD4Q_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) {}

        /// <summary>Source for the trace.</summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource(
                                                                  "ULXD4Q.Driver.DeviceDriver");

        /// <summary>Source for the information trace.</summary>
        private static readonly SeverityTraceSource _infoTrace = new SeverityTraceSource(
                                                                     "ULXD4Q.Driver.DeviceDriver(info)",
                                                                     SourceLevels.Information);

        /// <summary>Gets the trace.</summary>
        ///
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace => _trace;

        /// <summary>Gets the information trace.</summary>
        ///
        /// <value>The information trace.</value>
        public override SeverityTraceSource InfoTrace => _infoTrace;

        /// <summary>Device driver factory for the ULXD4Q_DeviceDriver device.</summary>
        internal sealed class EditorTokenDriveConverter : DeviceDriverFactory
        {
            /// <summary>The device classification.</summary>
            private readonly DanteDeviceClassification _deviceClassification;

            /// <summary>Constructor.</summary>
            ///
            /// <param name="deviceClassification">The device classification.</param>
            internal EditorTokenDriveConverter(ULXD4Q_DeviceClassification deviceClassification)
            {
                // Typed as the ULXD4Q classification so this factory cannot be paired with another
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
            public override Type DeviceType => typeof(ULXD4Q_DeviceDriver);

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
                return new ULXD4Q_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
