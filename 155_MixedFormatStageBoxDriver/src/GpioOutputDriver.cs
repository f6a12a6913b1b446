using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// The driver for a Mixed Format StageBox's GPIO output channel.
	/// </summary>
	internal sealed class GpioOutputDriver : DanteDeviceIO, IOwnable, ISnapshottable<GpioOutputParameterId>
	{
		private IBuildsRenraTroDeviceParameters m_currentCategory;
		/// <summary>
		/// Unlike the digital input pair driver's field, this one is not readonly. OwnershipContext
		/// tolerates it being null.
		/// </summary>
		private LocalOwnershipEnforcer m_ownershipEnforcer;
		private EnumeratedParametersCollection<GpioOutputParameterId> m_enumeratedParameters;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

		/// <summary>
		/// Create a new instance of the <see cref="GpioOutputDriver"/>.
		/// </summary>
		/// <param name="slot">The domain name for <see cref="Component"/>.</param>
		/// <param name="number">The index in <paramref name="slot"/> to which we refer.</param>
		/// <seealso cref="Slot.PluggedComponent"/>
		public GpioOutputDriver( Slot slot, int number ) : base( new GpiChannelDomainsBuilder( slot, number, RoutingAssignerArgs.IoStyle.Output ) )
		{
		}

		/// <summary>
		/// The null-conditional yields null instead of throwing while no enforcer is held.
		/// </summary>
		IOwnershipContext IOwnable.OwnershipContext => m_ownershipEnforcer?.OwnershipContext;

		/// <summary>
		/// Gets the prefix for parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return m_currentCategory;
		}

		/// <summary>
		/// Keyed by GpioOutputParameterId, kept apart from the IDs of the ownership-free GPIO
		/// output so their snapshots do not mix.
		/// </summary>
		EnumeratedParametersCollection<GpioOutputParameterId> ISnapshottable<GpioOutputParameterId>.SnapshotParameters => m_enumeratedParameters;

		System.Collections.Generic.Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot( (ISnapshottable<GpioOutputParameterId>)this );
		}

		bool ISnapshottable.ApplySnapshot( Snapshot snapshot )
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot( (ISnapshottable<GpioOutputParameterId>)this, snapshot );
		}

		/// <summary>
		/// Gets the Trace for the connection monitor log.
		/// </summary>
		public override SeverityTraceSource Trace => s_trace;

		/// <inheritdoc />
		public override DomainId? OwnershipDomainId => DomainId.Extension;

		/// <summary>
		/// Called when object is disposed.
		/// </summary>
		/// <param name="disposing">Whether the object should be disposed.</param>
		protected override void Dispose( bool disposing )
		{
			// The finally makes base.Dispose run even if releasing the ownership enforcer throws.
			try
			{
				if( disposing )
				{
					m_ownershipEnforcer?.Dispose();
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}
	}
}
