/*
 * Defines the Dante device driver classified as "Live Dante Expansion" and the factory that builds
 * it. The factory keeps the classification it was given, reports the driver type, and creates one
 * driver per host and index. Each driver forwards those values to DanteDeviceDriver, then calls
 * FinishInit.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver
{
    [DeviceClassification("Live Dante Expansion", false)]
    [DeviceSpecification(64, 64, 0, 0, 0, 0)]
    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        #region Private Fields

        /// <summary>
        /// Static, so all driver instances share these two sources; the Trace and InfoTrace
        /// overrides return them.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);

        #endregion

        /// <summary>
        /// FinishInit runs only after the base constructor has finished with host and indexOnHost.
        /// </summary>
        public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) => FinishInit();

        #region Public Properties

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        #endregion
    }

    internal class LiveDanteExpansionDeviceDriverFactory : DeviceDriverFactory
    {
        private readonly LiveDanteExpansionDeviceClassification deviceClassification;

        internal LiveDanteExpansionDeviceDriverFactory(LiveDanteExpansionDeviceClassification deviceClassification) => this.deviceClassification = deviceClassification;

        public override DanteDeviceClassification DeviceClassification => deviceClassification;

        public override Type DeviceType => typeof(LiveDanteExpansionDeviceDriver);

        /// <summary>
        /// Each call returns a new driver; host and index pass through unchanged.
        /// </summary>
        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) => new LiveDanteExpansionDeviceDriver(host, indexOnHost);
    }
}
