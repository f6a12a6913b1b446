/*
 * Represents one GPI output channel of the MADI bridge as a Dante device I/O that can also be
 * owned and snapshotted. Its domains come from a GpiChannelDomainsBuilder for the slot and index
 * in the output direction. Its ownership context is read from a local ownership enforcer, and the
 * explicit snapshot interface members delegate to the TakeSnapshot and ApplySnapshot members
 * available on this object. Disposal releases the enforcer before the base class is disposed.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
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
    internal sealed class GpiOutput : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>
    {
        private static readonly SeverityTraceSource GpiTrace =
            new SeverityTraceSource("MadiBridge.Driver.GpiOutput");


        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;


        private LocalOwnershipEnforcer ownershipEnforcer;


        private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;


        public GpiOutput(Slot slot, int index)
            : base(
                    new GpiChannelDomainsBuilder(slot,
                                                 index,
                                                 IoStyle.Output))
        {
        }


        /// <summary>
        /// Yields null when no enforcer is set instead of throwing. The driver's own
        /// OwnershipContext has no such guard.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer?.OwnershipContext;


        protected override string ParameterNamePrefix { get; } = "MadiBridge.GpioOutput.";


        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
            => this.renraTroParametersBuilder;


        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters =>
            this.snapshotParameters;


        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();


        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);


        public override SeverityTraceSource Trace => GpiTrace;


        /// <summary>
        /// Reporting the broadcast domain is what makes MadiBridgeDeviceDriver collect this
        /// channel's ownership context for its ownership macros.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.Broadcast;


        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Released only on explicit disposal. The null-conditional call covers a
                    // missing enforcer.
                    this.ownershipEnforcer?.Dispose();
                }
            }

            finally
            {
                // Kept in finally so the base class is disposed even if releasing the enforcer
                // throws.
                base.Dispose(disposing);
            }
        }
    }
}
