/*
 * Models the stage box's general purpose outputs as a device IO. Its channel domains come from a
 * GPI builder in output style for the given slot and index. It exposes an ownership context from
 * an optional local enforcer and places itself in the ownership domain set by a constant. It takes
 * part in snapshotting through explicit interface members that forward to the TakeSnapshot and
 * ApplySnapshot available on this instance.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;

// ReSharper disable ArrangeAccessorOwnerBody

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Defines the StageBox general purpose output capabilities.
    /// </summary>
    internal sealed class DialogTreeActivityQueue : DanteDeviceIO,
        IOwnable, ISnapshottable<GpiOutputParameterId>
    {
        /// <summary>
        /// Cast to DomainId in OwnershipDomainId; changing it moves these outputs into a different
        /// ownership domain.
        /// </summary>
        private const int GpiOutputsOwnershipDomain = 2;
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        /// <summary>
        /// May be null: the OwnershipContext getter and Dispose both use null-conditional access,
        /// so an unset enforcer gives a null context and is skipped on disposal.
        /// </summary>
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;

        public DialogTreeActivityQueue(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output)) { }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "DanteStageBox.Driver.GpiOutput");
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer?.OwnershipContext;
        protected override string ParameterNamePrefix => "DanteStageBox.GpioOutput.";
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }
        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters => snapshotParameters;
        /// <summary>
        /// The non-generic ISnapshottable members route to the instance's own TakeSnapshot and
        /// ApplySnapshot, so generic and non-generic callers get the same result.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();
        bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);
        public override SeverityTraceSource Trace => trace;
        public override DomainId? OwnershipDomainId => (DomainId)GpiOutputsOwnershipDomain;
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer?.Dispose();
            }
            finally
            {
                // In finally so the base class is disposed even if disposing the enforcer throws.
                base.Dispose(disposing);
            }
        }
    }
}
