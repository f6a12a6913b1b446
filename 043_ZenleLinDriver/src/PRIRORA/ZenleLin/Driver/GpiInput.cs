/*
 * Represents one GPI input channel as a Dante device IO. Its domains come from a GPI channel
 * builder for the given slot and index, using the receive IO style.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
{
	public GpiInput(Slot slot, int index)
		: base(new PRIRORA.TempestDante.IODevice.Construction.GpiChannelDomainsBuilder(slot, index, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.RxStyle))
	{
	}

	/// <summary>
	/// One trace source shared by all GpiInput instances.
	/// </summary>
	private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");

	public override SeverityTraceSource Trace => trace;
}
