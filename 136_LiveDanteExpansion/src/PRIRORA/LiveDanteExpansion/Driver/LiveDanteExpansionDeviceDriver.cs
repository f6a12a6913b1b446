/*
 * Declares a Dante device driver with the "Live Dante Expansion" classification and a 64-by-64
 * specification in its attributes, built on the shared DanteDeviceDriver base. The constructor
 * hands host and index to the base and then completes setup. The overrides supply the ConMon
 * device host, the messaging gateway looked up in the environment's services, and two static trace
 * sources that every instance shares.
 */
using System.Diagnostics;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;


namespace PRIRORA.LiveDanteExpansion.Driver
{
    [ DeviceClassification( "Live Dante Expansion", false )]
    [ DeviceSpecification( 64, 64, 0, 0, 0, 0 )]
    
    
    sealed internal class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        public LiveDanteExpansionDeviceDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost)
        {
            // Runs last, after the base constructor has taken the host and index.
            FinishInit();
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver" );

        /// <summary>
        /// Separate source set to Information level, kept apart from the general trace.
        /// </summary>
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)",
                                     SourceLevels.Information );

        public override void BuildConMonDeviceHost()
        {
            ConMonDeviceHost = new RenraTroDeviceHost( this );
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway( IEnvironment environment )
        {
            // Looked up in the environment's services on each call; the driver keeps no reference
            // of its own.
            return environment.Services.Get<RenraTroMessagingGateway>();
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }
    }
}
