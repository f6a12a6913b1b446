namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A domain that can take the sum of several sources: how many it sums.
    /// </summary>
    public interface ISumsSignals
    {
        uint SummingCount { get; }
    }
}
