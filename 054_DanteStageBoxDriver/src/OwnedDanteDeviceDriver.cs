/*
 * Adds ownership to a Dante device driver: the constructor passes the host and index from the
 * construction args to the base, keeps the channel ranges for the DanteChannelRanges override, and
 * builds a local ownership enforcer whose context is exposed through IOwnable and which is
 * released before base disposal.
 */
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Base class for Dante devices which are managed with ownership.
    /// </summary>
    /// <typeparam name="TDeviceParameterId">Parameter id enum for this device driver object.</typeparam>
    internal abstract class OwnedDanteDeviceDriver<TDeviceParameterId>
        : DanteDeviceDriver<TDeviceParameterId>,
          IOwnable

        where TDeviceParameterId : struct
    {
        private readonly DanteChannelRanges _danteChannelRanges;
        /// <summary>
        /// Created once per driver and disposed only on an explicit Dispose call.
        /// </summary>
        private readonly LocalOwnershipEnforcer _localOwnershipEnforcer;

        internal OwnedDanteDeviceDriver(
            DeviceDriverConstructionArgs constructionArgs,
            DanteChannelRanges danteChannelRanges)
            : base(constructionArgs.DevicesHost, constructionArgs.IndexOnHost)
        {
            _danteChannelRanges = danteChannelRanges;

            _localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// Explicit implementation, so the context is reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
            => _localOwnershipEnforcer.OwnershipContext;

        /// <inheritdoc />
        public override DanteChannelRanges DanteChannelRanges => _danteChannelRanges;

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Runs in finally so base disposal still happens if disposing the enforcer throws.
                base.Dispose(disposing);
            }
        }
    }
}
