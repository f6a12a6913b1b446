using System.Collections.Generic;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// Maps the address a route names to the domain that stands there for routing, and back.
    /// </summary>
    public interface IRedirectsDomains
    {
        /// <summary>
        /// The domain routing at the address reaches, or null.
        /// </summary>
        Domain GetRedirectedDomain(Address address);

        Domain[] GetRedirectedDomains(IEnumerable<Address> addresses);

        /// <summary>
        /// The domain the address was redirected from, or null.
        /// </summary>
        Domain GetOriginalDomain(Address address);

        /// <summary>
        /// Redirects each address of the map (a device's component) to the address it maps to (the
        /// domain on the host that carries it): routing at the first reaches the second.
        /// </summary>
        void StartRedirection(IDictionary<Address, Address> redirections);
    }
}
