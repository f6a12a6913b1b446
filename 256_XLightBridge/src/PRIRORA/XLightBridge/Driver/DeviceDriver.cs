/*
 * Implements the driver for this device kind on top of a shared base driver, and exposes its
 * parameter-hosting settings through explicit interface members. The nested factory lets the
 * global driver registry create an instance for a given host and index. The driver also supplies
 * its own diagnostic-events builder and two trace sources, one of them fixed at Information level.
 */
namespace PRIRORA.XLightBridge.Driver
{
    using System;
    using System.Diagnostics;

    using Annotations;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using SolraLor.Parameters;
    using NetworkTypes.IODevice;

    using Severity;

    using TempestDante.IODevice;
    using TempestDante.IODevice.Construction;

    using UtilsLib;

    [DeviceClassificationAttribute("XL Bridge", false)]
    [DeviceContractsAttribute]
    [DeviceSpecification(
        256,
        256,
        0,
        0,
        0,
        0,
        PsuCount = 2,
        ImplementsRenraTroProtocol = true)]
    public class DeviceDriver :
        PriroraDanteDeviceDriver,
        IHostsDeviceParameters
    {
        public DeviceDriver(IHostsDevices host, UInt16 indexOnHost) :
            base(host, indexOnHost)
        {
            // Checks for a missing host inside the body, so the base constructor has already run
            // with the value by this point.
            PriroraAssert.Assert(host != null);
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "XLightBridge.Driver.DeviceDriver");

        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource(
                "XLightBridge.Driver.DeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Overridden so that diagnostic events built for this driver are the device-specific
        /// DiagnosticEvent type, with its own parameter name prefix.
        /// </summary>
        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new global::XLightBridge.Driver.DeviceDiagnosticEventsBuilder();
        }

        Boolean IHostsDeviceParameters.CanBeWrittenTo => true;

        Families IHostsDeviceParameters.Family => Families.XL_Bridge;

        String IHostsDeviceParameters.ParameterNamePrefix => "XLightBridge.Device.";

        String IHostsDeviceParameters.ParameterNameSuffix => String.Empty;

        public override SeverityTraceSource Trace => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;

        /// <summary>
        /// Factory handed to the global registry; it adds only construction, since the generic base
        /// supplies the classification and the device type.
        /// </summary>
        internal sealed class DriverFactory :
            global::XLightBridge.Driver.ClassifiedDeviceDriverFactory<DeviceDriver>
        {
            internal DriverFactory(DeviceClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
            {
                return new DeviceDriver(host, indexOnHost);
            }
        }
    }
}
