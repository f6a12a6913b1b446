/*
 * Defines the Dante device driver for the expansion, declared read-only with 64 transmit and 64
 * receive channels and no flows, peers or external devices. The constructor passes host and index
 * to the base class, then calls FinishInit. The overrides supply the ConMon device host and the
 * messaging gateway taken from the environment's services. They also supply two trace sources
 * shared by all instances.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Diagnostics;

namespace LiveDanteExpansion.Driver
{
    /// <summary>
    /// The driver behind the Live Dante Expansion.
    /// </summary>
    [DeviceClassification("Live Dante Expansion", writable: false)]
    [PRIRORA.TempestDante.IODevice.Construction.DeviceSpecification(txChannelCount: 64, rxChannelCount: 64, txFlowCount: 0, rxFlowCount: 0, peerCount: 0, externalDeviceCount: 0)]
    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            // C# runs the base constructor first, so FinishInit sees host and index already handed
            // to the base class.
            this.FinishInit();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver");

        /// <summary>
        /// Created with SourceLevels.Information, unlike trace, which is created with a name only.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource
            ("LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information);
        
        public override void BuildConMonDeviceHost()
        {
            // The new host is given this driver, tying it to this instance.
            this.ConMonDeviceHost = new RenraTroDeviceHost(this);
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            // The gateway is looked up by its concrete type in the environment's services rather
            // than constructed here.
            return environment.Services.Get<RenraTroMessagingGateway>();
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                // Both trace properties return static fields, so every driver of this type logs to
                // the same two sources.
                return trace;
            }
        }

        public override SeverityTraceSource InfoTrace
        {
            get
            {
                return infoTrace;
            }
        }
    }
}
