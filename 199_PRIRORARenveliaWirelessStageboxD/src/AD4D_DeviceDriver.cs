/*
 * Declares the driver for the AD4D model of the Renvelia wireless stagebox, a thin subclass of
 * AxientDeviceDriver. The class attributes link it to the "AD4D" classification and a device
 * specification. Its constructor is private, so instances come only from the nested factory. The
 * factory holds the AD4D classification it is given and passes host and index straight through to
 * the constructor. The driver itself only supplies its two trace sources and leaves all other
 * behaviour to the base class.
 */
using System.Diagnostics;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;
using System;

namespace PRIRORA.RenveliaWirelessStagebox.Driver
{
    /// <summary>
    /// A class for controlling a Renvelia AD4D device driver
    /// </summary>
    [DeviceClassificationAttribute("AD4D", false)]
    [DeviceSpecification(2, 1, 0, 0, 0, 0, ImplementsRenraTroProtocol = false)]
    public class AD4D_DeviceDriver : AxientDeviceDriver
    {
        /// <summary>
        /// Static, so every AD4D driver instance writes to the same information-level source, which
        /// is kept apart from the general trace below.
        /// </summary>
        static private readonly SeverityTraceSource infoTrace = new SeverityTraceSource("AD4D.Driver.DeviceDriver(info)", SourceLevels.Information);
        static private readonly SeverityTraceSource trace = new SeverityTraceSource("AD4D.Driver.DeviceDriver");

        #region Factory

        /// <summary>
        /// This factory is the only way to create the driver because the constructor is private;
        /// CreateDevice is the hook the base factory calls with the host and the slot index on that
        /// host.
        /// </summary>
        internal sealed class FactoryClass : DeviceDriverFactory
        {
            private readonly AD4D_DeviceClassification deviceClassification;

            internal FactoryClass(AD4D_DeviceClassification oid64)
            {
                deviceClassification = oid64;
            }

            /// <summary>
            /// Returns the classification passed to the constructor as it is; a null passed in is
            /// returned as null.
            /// </summary>
            public override DanteDeviceClassification DeviceClassification => deviceClassification;

            public override Type DeviceType => typeof(AD4D_DeviceDriver);

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new AD4D_DeviceDriver(host, indexOnHost);
            }
        }
        #endregion


        /// <summary>
        /// Driver instance for a physical IO device.
        /// </summary>
        private AD4D_DeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
        }

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;
    }
}
