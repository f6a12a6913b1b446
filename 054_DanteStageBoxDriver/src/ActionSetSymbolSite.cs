/*
 * Represents one GPI output port of a slot as a Dante device I/O, built as a single channel
 * through a GpiChannelDomainsBuilder. On top of the base class it adds ownership and snapshot
 * support: the ownership context and the snapshot parameter set are read from private fields, and
 * the non-generic ISnapshottable members forward to this.TakeSnapshot and this.ApplySnapshot.
 * Disposal releases the ownership enforcer, when one is set, before the base class is disposed.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using PRIRORA.DanteStageBox;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Snapshotting;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using ISnapshottable = PRIRORA.IODevice.Snapshotting.ISnapshottable;

    /// <summary>
    /// Provides hardware I/O control access to a DSB GPI output port.
    /// </summary>
    internal sealed class ActionSetSymbolSite : DanteDeviceIO, IOwnable,
        ISnapshottable<GpiOutputParameterId>
    {
        /// <summary>
        /// One trace source shared by every instance of this class and returned by the Trace
        /// override.
        /// </summary>
        private static readonly SeverityTraceSource Trace1 = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        private IBuildsRenraTroDeviceParameters parametersBuilder;

        private LocalOwnershipEnforcer ownershipEnforcer;

        private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;

        /// <summary>
        /// Slot and index go straight to the domains builder with no checks here;
        /// IoStyle.OneChannel maps the port to one channel, unlike the four-bits-to-one-channel
        /// style used for the GPI input.
        /// </summary>
        public ActionSetSymbolSite(Slot slot, int indexOnHost)
            : base(new GpiChannelDomainsBuilder(slot, indexOnHost, IoStyle.OneChannel))
        {
        }

        #region IOwnable implementation

        IOwnershipContext IOwnable.OwnershipContext
        {
            // Returns null rather than throwing while no enforcer is set, so callers of
            // OwnershipContext must handle a null context.
            get { return this.ownershipEnforcer != null ? this.ownershipEnforcer.OwnershipContext : null; }
        }

        #endregion IOwnable implementation

        protected override string ParameterNamePrefix
        {
            get { return "DanteStageBox.GpioOutput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.parametersBuilder;
        }

        #region Snapshottable implementation

        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters
        {
            get
            {
                return this.snapshotParameters;
            }
        }

        /// <summary>
        /// The non-generic ISnapshottable here is the alias from the using block; both members
        /// forward without adding any logic.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        #endregion Snapshottable implementation

        public override SeverityTraceSource Trace
        {
            get
            {
                return Trace1;
            }
        }

        /// <summary>
        /// Every instance reports DomainId2 as its ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.DomainId2; }
        }

        /// <summary>
        /// The enforcer is disposed only when set, as in OwnershipContext. The finally
        /// block makes sure base disposal runs even if this throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && this.ownershipEnforcer != null)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
