using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A domain that holds domains under it (a host, a sub host, a slot, an I/O), and how they are
    /// arranged; a component holds none.
    /// </summary>
    public interface IHasSubDomains
    {
        /// <summary>
        /// The domains directly under this one, in their order.
        /// </summary>
        Domain[] SubDomains { get; }

        /// <summary>
        /// How the domains under this one are arranged.
        /// </summary>
        Arrangement ArrangementOfSubDomains { get; }
    }
}
