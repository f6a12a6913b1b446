/*
 * Represents a write-direction channel from GpiChannelDomainsBuilder as a Dante device I/O with
 * snapshot support and no ownership. Unlike the owned GPIO output, it holds no ownership enforcer
 * and does not override OwnershipDomainId or Dispose. Its parameters are named under the
 * MixedFormatStageBox.GpioOutputWithoutOwnership. prefix, which differs from the owned variant's
 * MixedFormatStageBox.GpioOutput. prefix.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed class StreamDictionaryActivityQueue : DanteDeviceIO, ISnapshottable<GpioOutputWithoutOwnershipParameterId>
    {
        private IBuildsRenraTroDeviceParameters _parentBuilder;
        private EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> _writableMutableParameters;

        public StreamDictionaryActivityQueue(Slot slot, int inputNumber) : base(new GpiChannelDomainsBuilder(slot, inputNumber, IoStyle.Write))
        {

        }

        /// <summary>
        /// One trace source is shared by every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource _severityTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputWithoutOwnershipDriver");
        protected override string ParameterNamePrefix { get { return "MixedFormatStageBox.GpioOutputWithoutOwnership."; } }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() { return _parentBuilder; }
        EnumeratedParametersCollection<GpioOutputWithoutOwnershipParameterId> ISnapshottable<GpioOutputWithoutOwnershipParameterId>.SnapshotParameters { get { return _writableMutableParameters; } }
        Dictionary<object, object> ISnapshottable.TakeSnapshot() { return this.TakeSnapshot<GpioOutputWithoutOwnershipParameterId>(); }
        Boolean ISnapshottable.ApplySnapshot(Snapshot snapshot) { return this.ApplySnapshot(snapshot); }
        public override SeverityTraceSource Trace { get { return _severityTraceSource; } }
    }
}
