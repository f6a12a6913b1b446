/*
 * Represents one general-purpose input channel as Dante device IO. The constructor gives the base
 * class a domains builder for its slot, its channel and the Flow style, and the class supplies its
 * trace source and parameter-name prefix.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace MadiBridge.Driver
{
	internal sealed class GpiInput : DanteDeviceIO
	{
		/// <summary>
		/// Static, so every GpiInput traces under this one source name.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("MadiBridge.Driver.GpiInput");

		public GpiInput(Slot slot, int channel)
			: base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.Flow))
		{
			PriroraAssert.Assert(slot != null);
		}

		protected override string ParameterNamePrefix
		{
			get { return "MadiBridge.GpioInput."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroParametersBuilder;
		}

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}

		#region Private Fields

		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

		#endregion
	}
}
