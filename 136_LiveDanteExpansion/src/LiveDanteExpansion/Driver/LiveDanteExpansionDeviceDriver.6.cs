/*
 * Defines a sealed Dante device driver that hands its construction to the DanteDeviceDriver base
 * and then calls FinishInit. It reports through two static trace sources, one of them fixed at the
 * Information level.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace LiveDanteExpansion.Driver {
	[DeviceClassification( "Live Dante Expansion", false )]
	[DeviceSpecification( 64, 64, 0, 0, 0, 0 )]
	sealed class LiveDanteExpansionDeviceDriver : DanteDeviceDriver {

		public LiveDanteExpansionDeviceDriver( IHostsDevices host, ushort indexOnHost, ResourceImporter resourceImporter )
			: base( host, indexOnHost, resourceImporter ) {
			// FinishInit is called last, once the base constructor has received the host, index
			// and resource importer.
			FinishInit();
		}


		public override SeverityTraceSource Trace { get { return _trace; } }

		public override SeverityTraceSource InfoTrace { get { return _infoTrace; } }



		/// <summary>
		/// These are static, so every driver instance writes to the same two trace sources.
		/// </summary>
		static readonly SeverityTraceSource _trace = new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver" );
		static readonly SeverityTraceSource _infoTrace = new SeverityTraceSource( "LiveDanteExpansion.Driver.LiveDanteExpansionDeviceDriver(info)", SourceLevels.Information );
	}
}
