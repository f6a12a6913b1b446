using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// The driver for a MxF module's GPIO input channel.
	/// </summary>
	internal sealed class GpioInputDriver : DanteDeviceIO
	{

		/// <summary>
		/// Unlike the GPIO outputs, this driver takes no snapshots and holds no ownership.
		/// </summary>
		private IBuildsRenraTroDeviceParameters m_currentCategory;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioInputDriver");

		/// <summary>
		/// Create a new instance of the <see cref="GpioInputDriver"/>.
		/// </summary>
		/// <param name="slot">The domain name for <see cref="Component"/>.</param>
		/// <param name="number">The index in <paramref name="slot"/> to which we refer.</param>
		/// <exception cref="PriroraAssertException"><paramref name="slot"/>is <c>null</c>.</exception>
		/// <seealso cref="Slot.PluggedComponent"/>
		public GpioInputDriver( Slot slot, int number ) : base( new GpiChannelDomainsBuilder( slot, number, RoutingAssignerArgs.IoStyle.Input ) )
		{
			// Runs only after the base constructor, so a null slot has already been passed to
			// GpiChannelDomainsBuilder before this check fires.
			PriroraAssert.Assert( slot != null );
		}
		
		/// <summary>
		/// Gets the prefix for parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioInput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return m_currentCategory;
		}

		/// <summary>
		/// Gets the Trace for the connection monitor log.
		/// </summary>
		public override SeverityTraceSource Trace => s_trace;
	}
}
