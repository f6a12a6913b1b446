/*
 * A sealed Dante device driver that a host creates at a given index. The constructor passes the
 * host and index to the base class and then calls FinishInit. Every instance shares the same two
 * static trace sources, and the second of them is set to Information level.
 */
using System.Diagnostics;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace LiveDanteExpansion.Driver
{
    [DeviceClassification( "Live Dante Expansion", false )]
    [DeviceSpecification( 64, 64, 0, 0, 0, 0 ) ]

    internal sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver
    {
        public LiveDanteExpansionDeviceDriver ( IHostsDevices host , ushort indexOnHost) : base ( host, indexOnHost)
        {            
            // The base constructor has already run at this point, so any base state that
            // FinishInit relies on is set.
            this.FinishInit();
        }        

        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver" );
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information );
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
