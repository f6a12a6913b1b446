/*
 * Device driver for the MADI Bridge. Attributes declare its classification, its device
 * specification and its contracts. The class supplies the GPIO and diagnostic event builders that
 * the base driver uses when it builds IO. Construction passes the host and the index on that host
 * to the base and then calls FinishInit. Building IO runs the base step first and then frees the
 * template and publishes the assistant.
 */
using MadiBridge.Driver;

using PRIRORA.MadiBridge;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;

using System;
using System.Diagnostics;

namespace MadiBridge.Driver
{
    /// <summary>
    /// MadiBridgeDeviceDriver
    /// </summary>
    [DeviceClassificationAttribute("MADI Bridge", false)]
    [DeviceSpecification((ushort)(4 * 16), (ushort)(4 * 16), 4, 4, 0, 0, ImplementsRenraTroProtocol = true, PsuCount = 2)]
    [MadiBridgeDeviceContracts]
    internal sealed partial class MadiBridgeDeviceDriver : DanteDeviceDriver<DeviceParameterId>
    {
        public MadiBridgeDeviceDriver( IHostsDevices host, UInt16 indexOnHost )
            : base( host, indexOnHost )
        {
            // FinishInit is called only after the base constructor has run, so it works on an
            // initialized base.
            FinishInit();
        }

        protected override void BuildAndRegisterIO( Host netHost )
        {
            // The base registration must come first; FreeTemplateAndPublishAssistant follows so
            // that it acts on IO that has already been built and registered.
            base.BuildAndRegisterIO( netHost );
            FreeTemplateAndPublishAssistant();
        }

        #region Helper Methods

        /// <summary>
        /// Returns a new builder on each call, so no builder state carries over between builds.
        /// </summary>
        protected override DeviceIOBuilder GetGpiChannelsBuilder()
        {
            return new GpiChannelsBuilder();
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder()
        {
            return new MadiBridgeDiagnosticEventsBuilder();
        }

        #endregion

        #region Member Variables

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "MadiBridge.Driver.MadiBridgeDeviceDriver" );

        /// <summary>
        /// Kept separate from traceSource and created at the Information level, so informational
        /// messages go through their own source.
        /// </summary>
        private static readonly SeverityTraceSource infoTraceSource = new SeverityTraceSource( "MadiBridge.Driver.MadiBridgeDeviceDriver(info)", SourceLevels.Information );

        #endregion

        #region Schema Properties

        public override SeverityTraceSource Trace
        {
            get
            {
                return traceSource;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoTraceSource;
            }
        }

        #endregion
    }
}
