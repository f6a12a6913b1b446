using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor.Validation
{
    /// <summary>
    /// Checks a domain taken into a snapshot; registered with the <see cref="SnapshotValidator"/>.
    /// </summary>
    public interface ISnapshotDomainValidator
    {
        /// <summary>
        /// True when the domain is valid.
        /// </summary>
        bool TryValidateDomain(Domain domain);
    }
}
