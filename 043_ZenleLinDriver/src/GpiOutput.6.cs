/*
 * Represents one GPI output channel: the constructor wraps slot and index in a
 * GpiChannelDomainsBuilder marked as output and passes it, with the parent, to DanteDeviceIO.
 */
#region using

using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.ZenleLin;

#endregion

namespace ZenleLin.Driver
{
	internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>
	{
		public GpiOutput(Slot slot, int index, ServerScopeRegistryTree parent)
			: base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output), parent)
		{
		}

		/// <summary>
		/// One trace source shared by every GpiOutput, returned through Trace.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("ZenleLin.Driver.GpiOutput", true);

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}
	}
}
