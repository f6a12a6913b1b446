namespace PRIRORA.DualDomainRouting
{
    using System;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Encapsulates information required for Dante DualDomainRouting.
    /// </summary>
    public class DualDomainRoutingConfigurationEventArgs : EventArgs
    {
        /// <summary>
        /// Contains the audio device configuration for Dante DualDomainRouting.
        /// </summary>
        private readonly ISpecifiesDualDomainDevice _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="DualDomainRoutingConfigurationEventArgs"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        public DualDomainRoutingConfigurationEventArgs(ISpecifiesDualDomainDevice configuration)
        {
            // A null configuration is rejected here; the getter asserts the same rule again before
            // every read.
            PriroraAssert.Assert(configuration != null);
            this._configuration = configuration;
        }

        /// <summary>
        /// Gets the audio device configuration used to configure a device's AoIP-side input channels for Dante.
        /// </summary>
        /// <value>The configuration.</value>
        public ISpecifiesDualDomainDevice Configuration
        {
            get
            {
                PriroraAssert.Assert(this._configuration != null);
                return this._configuration;
            }
        }
    }
}
