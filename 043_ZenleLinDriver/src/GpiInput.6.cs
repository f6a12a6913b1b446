/*
 * Represents one GPI input channel: the constructor wraps slot and index in a
 * GpiChannelDomainsBuilder marked as input and passes it, with the parent, to DanteDeviceIO.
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
	internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
	{
		public GpiInput(Slot slot, int index, ServerScopeRegistryTree parent)
			: base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input), parent)
		{
		}

		/// <summary>
		/// One trace source shared by every GpiInput, returned through Trace.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("ZenleLin.Driver.GpiInput", true);

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}
	}
}
