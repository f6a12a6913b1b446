/*
 * Defines a GPI output channel, built like the input channel but with IoStyle.AsOutput, that also
 * exposes an ownership context and snapshot support. Its ownership context comes from a local
 * enforcer, which is disposed with the channel. The snapshot interface members pass straight
 * through to this.TakeSnapshot and this.ApplySnapshot.
 */
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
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
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace ZenleLin.Driver
{
    /// <summary>
    /// A general-purpose output channel. It can take part in ZenleLin shared-control ownership and
    /// can be snapshotted and restored.
    /// </summary>
    internal sealed class GpiOutput : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>
    {
        #region Fields
        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;
        private LocalOwnershipEnforcer ownershipEnforcer;
        private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;
        #endregion

        #region Constructors
        public GpiOutput(Slot slot, int index) : 
            base(new GpiChannelDomainsBuilder(slot, index, IoStyle.AsOutput))
        {
        }
        #endregion

        #region IOwnable
        /// <summary>
        /// The null-conditional makes a channel with no enforcer report a null context instead of
        /// throwing.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer?.OwnershipContext;
        #endregion

        #region PriroraDanteDeviceIO
        private static readonly SeverityTraceSource SourceTrace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");
        protected override string ParameterNamePrefix => "ZenleLin.GpioOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return renraTroParametersBuilder;
        }

        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters => snapshotParameters;

        /// <summary>
        /// These are explicit implementations, so the snapshot members can be reached only through
        /// the ISnapshottable interfaces, not through a GpiOutput reference.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        public override SeverityTraceSource Trace => SourceTrace;

        /// <summary>
        /// Placing this in ZenleLin makes the driver register every GpiOutput with the ownership
        /// macros.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.ZenleLin;
        #endregion

        #region Disposable
        /// <summary>
        /// The enforcer is disposed only on the disposing path, not from a finalizer, and the
        /// finally makes base.Dispose run even if that disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
    }
}
