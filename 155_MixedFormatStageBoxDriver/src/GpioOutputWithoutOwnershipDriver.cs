using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// The driver for a MxF module's GPIO output channel.
	/// </summary>
	internal sealed class GpioOutputWithoutOwnershipDriver : DanteDeviceIO, ISnapshottable<GpioOutputWithoutOwnershipParameterId>
	{
		/// <summary>
		/// Same as GpioOutputDriver except that it implements no IOwnable and holds no enforcer, so
		/// it needs no Dispose override. Its own prefix and ID type keep its parameters and
		/// snapshot keys distinct from the owned variant.
		/// </summary>
		private IBuildsRenraTroDeviceParameters m_currentCategory;
		private EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> m_enumeratedParameters;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");

		/// <summary>
		/// Create a new instance of the <see cref="GpioOutputWithoutOwnershipDriver"/>.
		/// </summary>
		/// <param name="slot">The domain name for <see cref="Component"/>.</param>
		/// <param name="number">The index in <paramref name="slot"/> to which we refer.</param>
		/// <seealso cref="Slot.PluggedComponent"/>
		public GpioOutputWithoutOwnershipDriver( Slot slot, int number ) : base( new GpiChannelDomainsBuilder( slot, number, RoutingAssignerArgs.IoStyle.Output ) )
		{
		}
		
		/// <summary>
		/// Gets the prefix for parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutputWithoutOwnership.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return m_currentCategory;
		}

		EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> ISnapshottable<GpioOutputWithoutOwnershipParameterId>.SnapshotParameters => m_enumeratedParameters;

		/// <summary>
		/// The cast selects the typed helper for GpioOutputWithoutOwnershipParameterId.
		/// </summary>
		System.Collections.Generic.Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot( (ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this );
		}

		bool ISnapshottable.ApplySnapshot( Snapshot snapshot )
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot( (ISnapshottable<GpioOutputWithoutOwnershipParameterId>)this, snapshot );
		}

		/// <summary>
		/// Gets the Trace for the connection monitor log.
		/// </summary>
		public override SeverityTraceSource Trace => s_trace;
	}
}
