/*
 * Represents one general-purpose output channel, built like the input but with the Distributed
 * style. It also exposes an ownership context taken from its local ownership enforcer. It passes
 * the non-generic snapshot calls on to TakeSnapshot and ApplySnapshot on this instance, and it
 * exposes its enumerated snapshot parameters. Dispose releases the enforcer before the base
 * cleanup runs.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace MadiBridge.Driver
{
	/// <summary>
	/// A GPI output channel that also takes part in PRIRORA-domain ownership and in snapshot save and
	/// restore.
	/// </summary>
	internal sealed class GpiOutput : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

		public GpiOutput(Slot slot, int channel)
			: base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.Distributed))
		{
		}

		IOwnershipContext IOwnable.OwnershipContext
		{
			// Yields null while no enforcer is set, so a set of contexts collected from outputs
			// can contain null entries.
			get { return ownershipEnforcer == null ? null : ownershipEnforcer.OwnershipContext; }
		}

		protected override string ParameterNamePrefix
		{
			get { return "MadiBridge.GpioOutput."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroParametersBuilder;
		}

		#region ISnapshottable

		EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters
		{
			get { return snapshotParameters; }
		}

		/// <summary>
		/// The explicit ISnapshottable members resolve to the TakeSnapshot and ApplySnapshot that
		/// are reachable on this instance, so both interfaces share one snapshot path.
		/// </summary>
		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return this.TakeSnapshot();
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
		}

		#endregion

		public override SeverityTraceSource Trace
		{
			get { return traceSource; }
		}

		/// <summary>
		/// Reporting the PRIRORA domain puts this output in the set whose ownership contexts the device
		/// driver links to its ownership macros.
		/// </summary>
		public override DomainId? OwnershipDomainId
		{
			get { return DomainId.Prirora; }
		}

		protected override void Dispose(bool disposing)
		{
			// The try/finally runs base.Dispose even if disposing the enforcer throws. The
			// enforcer is only released when disposing is true, not on a finalizer pass.
			try
			{
				if (disposing)
					ownershipEnforcer?.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#region Private Fields

		private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
		private LocalOwnershipEnforcer ownershipEnforcer;
		private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;

		#endregion
	}
}
