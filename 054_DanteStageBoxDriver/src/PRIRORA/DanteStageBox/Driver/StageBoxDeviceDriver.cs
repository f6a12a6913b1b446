/*
 * Common base for stage-box drivers. It keeps the channel ranges handed in at construction and
 * builds a local ownership enforcer whose context backs the IOwnable contract. ConMon is routed
 * through the RenraTro host and gateway service, and the enforcer is disposed before the base
 * driver.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.WelveZo.Device;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using DanteChannelRanges = PRIRORA.TempestDante.DanteChannelRanges;

namespace PRIRORA.DanteStageBox.Driver
{
    abstract class StageBoxDeviceDriver<TParameterId> : DanteDeviceDriver<TParameterId>, IOwnable
    where TParameterId : struct
    {
        readonly DanteChannelRanges danteChannelRanges;
        readonly LocalOwnershipEnforcer ownershipEnforcer;

        internal StageBoxDeviceDriver(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs.DevicesHost, constructionArgs.IndexOnHost)
        {
            danteChannelRanges = channelRanges;
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        /// <summary>
        /// Returns the ranges given at construction, and nothing here reassigns them.
        /// </summary>
        public override PRIRORA.TempestDante.DanteChannelRanges DanteChannelRanges => danteChannelRanges;

        /// <summary>
        /// The stage boxes implement the console's own ConMon protocol (their specification says
        /// so), which no file of the generic drivers handled: their ConMon host and gateway are the
        /// RenraTro ones, as for every PRIRORA Dante device.
        /// </summary>
        public override void BuildConMonDeviceHost()
        {
            ConMonDeviceHost = new RenraTroDeviceHost(this);
        }

        protected override ConMonMessagingGateway GetConMonMessagingGateway(IEnvironment environment)
        {
            // Fetched from the environment's services each time a gateway is requested, and not
            // stored here.
            return environment.Services.Get<RenraTroMessagingGateway>();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is disposed only on explicit disposal, and the finally block makes
                // sure base disposal runs even if that disposal throws.
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
