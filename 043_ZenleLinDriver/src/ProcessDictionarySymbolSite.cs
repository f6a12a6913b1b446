/*
 * Represents one GPIO output channel of a slot. Its domains come from GpiChannelDomainsBuilder in
 * output style. It reports the GPIO ownership domain and implements IOwnable, so
 * ConfigSiteSymbolSite passes its ownership context to the ownership macro parameters. Snapshot
 * support forwards the untyped ISnapshottable calls to the TakeSnapshot and ApplySnapshot methods
 * visible on this type, over the enumerated parameter collection. An ownership enforcer is
 * optional, and both the context getter and disposal allow for it to be missing.
 */
using System.Collections.Generic;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Events;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.ResponseCodes;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.IODevice.ResponseCodes;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace ZenleLin.Driver
{
    internal sealed class ProcessDictionarySymbolSite : DanteDeviceIO, IOwnable, ISnapshottable<GpiOutputParameterId>, ISnapshottable
    {
        private IBuildsRenraTroDeviceParameters _builder;
        private LocalOwnershipEnforcer _ownershipEnforcer;

        private EnumeratedParametersCollection<GpiOutputParameterId> _lambdaContent;

        public ProcessDictionarySymbolSite(Slot host, int channelNumber)
            : base(new GpiChannelDomainsBuilder(host, channelNumber, IoStyle.Output))
        {
        }

        /// <summary>
        /// Static, so all output channels write to one trace source.
        /// </summary>
        private readonly static SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                // Returns null rather than throwing when no enforcer is set, so callers that
                // collect contexts may receive null.
                if (_ownershipEnforcer != null)
                {
                    return _ownershipEnforcer.OwnershipContext;
                }
                return null;
            }
        }

        protected override string ParameterNamePrefix
        {
            get
            {
                return "ZenleLin.GpioOutput.";
            }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return _builder;
        }

        /// <summary>
        /// The typed snapshot interface uses this collection as the set of parameters to capture
        /// and restore.
        /// </summary>
        EnumeratedParametersCollection<GpiOutputParameterId> ISnapshottable<GpiOutputParameterId>.SnapshotParameters
        {
            get
            {
                return _lambdaContent;
            }
        }

        Dictionary<object, object> ISnapshottable.TakeSnapshot()
        {
            // The explicit interface member cannot be reached through this, so the call binds to
            // another TakeSnapshot on this type instead of calling itself; the same holds for
            // ApplySnapshot.
            return this.TakeSnapshot();
        }

        bool ISnapshottable.ApplySnapshot(Snapshot host)
        {
            return this.ApplySnapshot(host);
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return _trace;
            }
        }

        /// <summary>
        /// Fixed to GPIO, so the driver's GPIO filter in JoinBitmapAndSaveStream always includes
        /// this channel.
        /// </summary>
        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.Gpio;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Like the OwnershipContext getter, this allows for no enforcer being set.
                    if (_ownershipEnforcer != null)
                    {
                        _ownershipEnforcer.Dispose();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
