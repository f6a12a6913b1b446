/*
 * Pairs the local host environment with the LDE protocol set in the shared StreamsBuilder. It is
 * exported under its own type so LdeStaticStreamsProvider can import it.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;

    using PRIRORA.DualDomainRouting;
    using PRIRORA.IODevice;
    using PRIRORA.LiveDanteExpansion.DualDomain;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LdeDualDomainStreamsBuilder : StreamsBuilder
    {
        #region Constructors and Destructors

        /// <summary>
        /// Private, so instances come only from MEF.
        /// </summary>
        [ImportingConstructor]
        private LdeDualDomainStreamsBuilder(
            ISpecifiesLocalHostEnvironment localHostEnvironment, 
            LdeProtocols ldeDualDomainProtocols)
            : base(localHostEnvironment, ldeDualDomainProtocols)
        {
        }

        #endregion
    }
}
