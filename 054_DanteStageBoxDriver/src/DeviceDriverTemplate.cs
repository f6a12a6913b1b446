/*
 * Generic base for Dante device drivers built from construction arguments. It keeps the channel
 * ranges it is given and returns them from the DanteChannelRanges override. It also builds a local
 * ownership enforcer from itself, exposes that enforcer's context through IOwnable, and disposes
 * the enforcer before base disposal when disposing managed resources.
 */
using JetBrains.Annotations;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal abstract class DeviceDriverTemplate<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
        where TParameterId : struct
    {
        #region Fields

        [NotNull]
        private readonly DanteChannelRanges danteChannelRanges;

        [NotNull]
        private readonly LocalOwnershipEnforcer ownershipEnforcer;

        #endregion

        #region Construction and destruction

        /// <summary>
        /// The host and the index on that host come from args; the enforcer is built after the
        /// ranges are stored and after the base constructor has run.
        /// </summary>
        internal DeviceDriverTemplate([NotNull] DeviceDriverConstructionArgs args, [NotNull] DanteChannelRanges danteChannelRanges)
            : base(args.DevicesHost, args.IndexOnHost)
        {
            this.danteChannelRanges = danteChannelRanges;
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        #endregion

        #region IOwnable Members

        [NotNull]
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        #endregion

        #region Public overriden properties

        public override DanteChannelRanges DanteChannelRanges => danteChannelRanges;

        #endregion

        #region Protected methods

        /// <summary>
        /// The finally block makes base disposal run even if disposing the enforcer throws; with
        /// disposing false, only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Call base class implementation.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
