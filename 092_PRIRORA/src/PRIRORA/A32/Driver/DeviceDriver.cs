/*
 * Defines the A32 driver on top of the shared mixed-format stage box driver. Its attributes
 * declare a device that cannot be daisy-chained, with 32 audio inputs and 32 audio outputs, one
 * temperature sensor, two power supplies, and no fans or GPIO. The driver itself adds only two
 * static trace sources and turns off overheating announcements. A nested factory turns a host and
 * an index into a driver. DriverComposer.ComposeDriver registers one such factory, built around a
 * fresh DeviceClassification, with the global driver factory registry.
 */
using System.Diagnostics;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.MixedFormatStageBox.Driver;
using PRIRORA.MixedFormatStageBox.Driver.Construction;
using PRIRORA.MixedFormatStageBox.Annotations;

using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.A32.Driver
{
    /// <summary>
    /// The empty audioInputsWithMic array means none of the 32 inputs is marked as having a mic.
    /// </summary>
    [DeviceClassification("A32", daisyChainable: false)]
    [DeviceSpecification(audioInputCount: 32,
                         audioOutputCount: 32,
                         audioInputsWithMic: new ushort[0],
                         lineOnlyInputsHaveGain: false,
                         gpiInputCount: 0,
                         gpiOutputCount: 0,
                         gposHaveOwnership: true,
                         rensaviaInputCount: 0,
                         rensaviaOutputCount: 0,
                         temperatureSensorCount: 1,
                         psuCount: 2,
                         fanCount: 0,
                         ImplementsRenraTroProtocol =  true)]
    [DeviceContracts]
    public sealed class DeviceDriver : MixedFormatStageBox.Driver.DeviceDriver
    {
        #region Construction

        public DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        #region Tracing

        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("A32.Driver.DeviceDriver");

        /// <summary>
        /// Unlike trace, this source is given Information as its default level.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace
            = new SeverityTraceSource("A32.Driver.DeviceDriver(info)",
                                      defaultLevel: SourceLevels.Information);

        public override SeverityTraceSource Trace => trace;

        public override SeverityTraceSource InfoTrace => infoTrace;

        /// <summary>
        /// Always false, so this model opts out of overheating announcements.
        /// </summary>
        public override bool ShouldAnnounceOverheating => false;

        #endregion // Tracing

        #endregion // Construction

        internal sealed class Factory
            : DriverFactory<DeviceDriver>
        {
            internal Factory(DeviceClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Each call returns a new driver, passing the host and index straight through.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(
                IHostsDevices host, ushort indexOnHost)
            {
                return new DeviceDriver(host, indexOnHost);
            }
        }
    }

    public static class DriverComposer
    {
        public static void ComposeDriver()
        {
            // Each call builds a new classification and factory before registering them.
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(
                new DeviceDriver.Factory(new DeviceClassification()));
        }
    }
}
