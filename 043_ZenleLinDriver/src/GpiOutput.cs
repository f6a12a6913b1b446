/*
 * Describes the output side of a slot's GPI channels as a Dante device IO that can also be owned
 * and snapshotted. Construction hands the base a channel-domain builder for output channels. A
 * local ownership enforcer supplies the ownership context and is released on dispose. The two
 * snapshot interfaces forward to this instance's own TakeSnapshot and ApplySnapshot members.
 */
namespace ZenleLin.Driver
{
    using System.Collections.Generic;
    using PRIRORA.ZenleLin;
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

    internal sealed class GpiOutput
        : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>, ISnapshottable
    {
        private static readonly SeverityTraceSource trace
            = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

        private IBuildsRenraTroDeviceParameters renraTroParametersBuilder;

        private LocalOwnershipEnforcer ownershipEnforcer;

        private EnumeratedParametersCollection<GpiOutputParameterId> snapshotParameters;

        public GpiOutput(Slot slot, int channelCount)
            : base(new GpiChannelDomainsBuilder(slot, channelCount, IoStyle.OutputChannels))
        {
        }

        /// <summary>
        /// Yields null instead of throwing while no enforcer is set, so callers reading this
        /// context must accept null.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this.ownershipEnforcer?.OwnershipContext;

        protected override string ParameterNamePrefix => "ZenleLin.GpioOutput.";

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.renraTroParametersBuilder;
        }

        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters
            => this.snapshotParameters;

        /// <summary>
        /// The explicit interface members only forward, so snapshot behaviour is defined by the
        /// TakeSnapshot and ApplySnapshot members reached through this instance.
        /// </summary>
        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
        {
            return this.ApplySnapshot(snapshot);
        }

        public override SeverityTraceSource Trace => trace;

        public override DomainId? OwnershipDomainId => DomainId.I2OwnershipDomain;

        /// <summary>
        /// The enforcer is disposed only when set, like the null-tolerant OwnershipContext
        /// getter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base disposal run even if disposing the enforcer throws.
            try
            {
                if (disposing)
                {
                    this.ownershipEnforcer?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
