/*
 * Driver for the ANI4OUT model that owns two device parameters, a string connection address and a
 * boolean connection status. BuildDeviceParameters creates both, keeps them in a list and applies
 * the state propagation policy to that list before deferring to the base. AttachDeviceParameters
 * later attaches every list entry after the base attaches its own. The two getters return those
 * same objects to the base class, so they must remain the instances created during the build.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.UtilsLib;
#pragma warning disable CS8602
#pragma warning disable CS8612
#pragma warning disable CS8625

namespace PRIRORA.VelneVio.Driver
{
    [DeviceClassification("ANI4OUT", false)]
    [DeviceSpecification(0, 4, 0, 0, 0, 0, ImplementsRenraTroProtocol = false)]
    public class ANI4OUT_DeviceDriver : DeviceDriver
    {
        /// <summary>
        /// Creates drivers for a host. It is the only shown caller of the private constructor, and
        /// it reports the classification it was given when it was made.
        /// </summary>
        internal sealed class Factory : DeviceDriverFactory
        {
            private readonly DanteDeviceClassification deviceClassification;

            internal Factory(ANI4OUT_DeviceClassification _deviceClassification)
            {
                this.deviceClassification = _deviceClassification;
            }

            public override DanteDeviceClassification DeviceClassification => this.deviceClassification;
            public override Type DeviceType => typeof(ANI4OUT_DeviceDriver);

            protected override DeviceDriverBase CreateDevice(IHostsDevices host, UInt16 indexOnHost)
            {
                return new ANI4OUT_DeviceDriver(host, indexOnHost);
            }
        }

        /// <summary>
        /// Static, so every ANI4OUT driver instance writes to the same two trace sources. The
        /// second source is created at Information level.
        /// </summary>
        private static readonly SeverityTraceSource Diag = new SeverityTraceSource("ANI4OUT.Driver.DeviceDriver");
        private static readonly SeverityTraceSource DiagInfo = new SeverityTraceSource("ANI4OUT.Driver.DeviceDriver(info)", SourceLevels.Information);

        public override SeverityTraceSource Trace { get { return Diag; } }
        public override SeverityTraceSource InfoTrace { get { return DiagInfo; } }

        StringDeviceParameter connectionAddressDeviceParameter;
        BoolDeviceParameter connectionStatusDeviceParameter;
        /// <summary>
        /// Assigned only in BuildDeviceParameters, so AttachDeviceParameters depends on that build
        /// having run first.
        /// </summary>
        private List<DeviceParameter> list;

        private ANI4OUT_DeviceDriver(IHostsDevices host, UInt16 indexOnHost) : base(host, indexOnHost)
        {
        }

        protected override void BuildDeviceParameters()
        {
            // The local list shadows the field. The field is set only after both parameters have
            // been added.
            List<DeviceParameter> list = new List<DeviceParameter>();

            this.connectionAddressDeviceParameter = new StringDeviceParameter(this.BuildDeviceParameterContext("ConnectionAddress"));
            list.Add(this.connectionAddressDeviceParameter);

            // A SwitchDeviceParameter is stored in the BoolDeviceParameter field, so it has to
            // derive from that type.
            this.connectionStatusDeviceParameter = new SwitchDeviceParameter(this.BuildDeviceParameterContext("ConnectionStatus"), false);
            list.Add(this.connectionStatusDeviceParameter);
            this.list = list;

            this.list.ConfigureStatePropagationPolicy();

            base.BuildDeviceParameters();
        }

        protected override void AttachDeviceParameters(Host netHost)
        {
            base.AttachDeviceParameters(netHost);

            foreach (var param in this.list.WhereNotNull())
            {
                AttachParameter(param);
            }
        }

        protected override StringDeviceParameter GetConnectionAddressParameter()
        {
            return this.connectionAddressDeviceParameter;
        }

        protected override BoolDeviceParameter GetConnectionStatusParameter()
        {
            return this.connectionStatusDeviceParameter;
        }
    }
}
