/*
 * Generic driver base that keeps the Dante channel ranges passed at construction. It also builds
 * its own local ownership enforcer and exposes that enforcer's context through IOwnable. The
 * enforcer lives as long as the driver and is disposed with it when Dispose is called with
 * disposing true.
 */
using DanteDotNet.Diagnostics;

using DanteStageBox.Driver.Construction;

using NetworkTypes.RoutingAssignerArgs;

using PRIRORA.Severity;

using SolraLor;
using SolraLor.Domains;

using PRIRORA.DanteDotNet;

using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;

using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Construction;
using TempestDante.IODevice.Control;
using TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class PluginScope<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable where TParameterId : struct
    {
        #region Private fields

        private readonly DanteChannelRanges danteChannelRanges;
        private readonly LocalOwnershipEnforcer ownershipEnforcer;
        #endregion

        #region Constructors

        /// <summary>
        /// The construction args are unpacked for the base class. The ranges are stored first, then
        /// the enforcer is built from this instance.
        /// </summary>
        internal PluginScope(DeviceDriverConstructionArgs args, DanteChannelRanges channelRanges)
            : base(args.DevicesHost, args.IndexOnHost, args.Resources)
        {
            danteChannelRanges = channelRanges;
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }
        #endregion
        #region IOwnable implementation

        /// <summary>
        /// Explicit implementation, so the context is reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }
        #endregion

        #region IODevice overrides

        public override DanteChannelRanges DanteChannelRanges
        {
            get
            {
                return danteChannelRanges;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Runs in finally, so base cleanup happens even if disposing the enforcer throws.
                base.Dispose(disposing);
            }
        }
        #endregion // IODevice overrides
    }
}
