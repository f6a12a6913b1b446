using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Gives access to the network's domains.
    /// </summary>
    public interface IManagesNetwork
    {
        DomainsManager Domains { get; }
    }
}
