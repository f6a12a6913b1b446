/*
 * Represents a write-direction channel from GpiChannelDomainsBuilder as a Dante device I/O that
 * can be snapshotted and owned. Snapshot members read the _writableMutableParameters collection
 * through explicit interface implementations. The ownership context comes from the
 * LocalOwnershipEnforcer when one is held, and the channel reports Domain2 as its ownership
 * domain. Dispose releases the enforcer before the base class does its own cleanup.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.WelveZo.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class EditorAttributeActivityQueue : DanteDeviceIO, ISnapshottable<GpioOutputParameterId>, IOwnable
    {
        private IBuildsRenraTroDeviceParameters _parentBuilder;
        private LocalOwnershipEnforcer _ownershipEnforcer;
        private EnumeratedParametersCollection<GpioOutputParameterId> _writableMutableParameters;

        public EditorAttributeActivityQueue(Slot slot, int inputNumber) : base(new GpiChannelDomainsBuilder(slot, inputNumber, IoStyle.Write))
        {

        }

        private static readonly SeverityTraceSource _severityTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");
        /// <summary>
        /// Returns null when no enforcer is held, so IOwnable callers must allow for a null
        /// context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer != null ? _ownershipEnforcer.OwnershipContext : null; } }
        protected override string ParameterNamePrefix { get { return "MixedFormatStageBox.GpioOutput."; } }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return _parentBuilder; }
        EnumeratedParametersCollection<GpioOutputParameterId> ISnapshottable<GpioOutputParameterId>.SnapshotParameters { get { return _writableMutableParameters; } }
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot<GpioOutputParameterId>(); }
        Boolean ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }
        public override SeverityTraceSource Trace { get { return _severityTraceSource; } }
        public override DomainId? OwnershipDomainId { get { return DomainId.Domain2; } }

        /// <summary>
        /// The finally block makes base.Dispose run even if disposing the enforcer throws. When
        /// disposing is false, the enforcer is left alone and only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
