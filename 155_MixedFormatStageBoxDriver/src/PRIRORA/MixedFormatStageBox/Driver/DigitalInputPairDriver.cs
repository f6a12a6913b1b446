using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using Snapshot = PRIRORA.IODevice.Snapshotting.Snapshot;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using System.Collections.Generic;
using PRIRORA.TalbeVik;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	/// <summary>
	/// The driver for a channel pair containing digital inputs on a Mixed Format stagebox.
	/// </summary>
	public class DigitalInputPairDriver : DanteDeviceIO, ISnapshottable<DigitalInputPairParameterId>
	{
		/// <summary>
		/// Released only when disposing is true, and always before the base class tears down the
		/// device IO.
		/// </summary>
		private readonly LocalOwnershipEnforcer m_ownershipEnforcer;
		private EnumeratedParametersCollection<DigitalInputPairParameterId> m_enumeratedParameters;
		private IBuildsRenraTroDeviceParameters m_currentCategory;
		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DigitalInputPairDriver");

		/// <summary>
		/// Create a new instance of the <see cref="DigitalInputPairDriver"/>.
		/// </summary>
		/// <param name="slot">The domain name for <see cref="Component"/>.</param>
		/// <param name="number">The index in <paramref name="slot"/> to which we refer.</param>
		/// <seealso cref="Slot.PluggedComponent"/>
		public DigitalInputPairDriver( Slot slot, int number ) : base( new DeviceIODomainsBuilder( slot, number, 1, NetworkTypes.RoutingAssignerArgs.IoStyle.Input, Signals.Audio, 1 ) )
		{
		}

		/// <summary>
		/// Gets the prefix for parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "MixedFormatStageBox.DigitalInputPair.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return m_currentCategory;
		}

		EnumeratedParametersCollection<DigitalInputPairParameterId> ISnapshottable<DigitalInputPairParameterId>.SnapshotParameters => m_enumeratedParameters;

		/// <summary>
		/// Explicit implementation. The cast to the generic interface routes the call to the typed
		/// snapshot helper, which reads SnapshotParameters keyed by DigitalInputPairParameterId.
		/// </summary>
		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot( (ISnapshottable<DigitalInputPairParameterId>)this );
		}

		/// <summary>
		/// Applying goes through the same typed helper as taking, and its bool result is passed
		/// back unchanged.
		/// </summary>
		bool ISnapshottable.ApplySnapshot( Snapshot snapshot )
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot( (ISnapshottable<DigitalInputPairParameterId>)this, snapshot );
		}

		/// <summary>
		/// Gets the Trace for the connection monitor log.
		/// </summary>
		public override SeverityTraceSource Trace => s_trace;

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
