/*
 * Represents a GPIO input on a slot: the constructor passes the slot and index with the Input
 * style to a GpiChannelDomainsBuilder for the base class, and the class supplies only its own
 * parameter name prefix and trace source.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	internal sealed class GpioInputDriver : DanteDeviceIO<GpioInputParameterId>
	{
		public GpioInputDriver(Slot slot, int index) : base(new GpiChannelDomainsBuilder(slot, index, NetworkTypes.RoutingAssignerArgs.IoStyle.Input))
		{
		}

		protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioInput.";

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");
		public override SeverityTraceSource Trace => GpioInputDriver.trace;
	}
}
