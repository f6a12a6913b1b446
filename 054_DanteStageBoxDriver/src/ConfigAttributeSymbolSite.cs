/*
 * Abstract base for a stage box device driver that fixes the parameter name prefix, keeps the
 * Dante channel ranges given at construction and exposes ownership through a protected enforcer
 * field. Both the ownership context getter and disposal dereference that field directly, so a
 * derived class must assign it before either is used.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using DF = SolteRen;
    using PRIRORA.UtilsLib;

    internal abstract class ConfigAttributeSymbolSite : PriroraDanteDeviceDriver, IOwnable
    {
        private readonly DanteChannelRanges channelRanges;

        protected LocalOwnershipEnforcer uriCollection;

        /// <summary>
        /// Host and index on host are taken from the construction args; channelRanges is asserted
        /// non-null and kept, read-only, for the driver's lifetime.
        /// </summary>
        internal ConfigAttributeSymbolSite(DeviceDriverConstructionArgs constructionArgs, DanteChannelRanges channelRanges)
            : base(constructionArgs.DevicesHost, constructionArgs.IndexOnHost)
        {
            PriroraAssert.Assert(channelRanges != null);
            this.channelRanges = channelRanges;
        }

        public override string ParameterNamePrefix
        {
            get { return "DanteStageBox.Device."; }
        }

        #region IOwnable members

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.uriCollection.OwnershipContext; }
        }

        #endregion IOwnable members

        /// <summary>
        /// The <see cref="DanteChannelRanges"/> instance for this device.
        /// </summary>
        public override DanteChannelRanges DanteChannelRanges
        {
            get { return this.channelRanges; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // No null test is made here, so Dispose(true) needs uriCollection assigned; the
                // finally block still disposes the base if this call throws.
                if (disposing)
                {
                    this.uriCollection.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
