namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A format for the labels of domains, offered by a routing context; its callers only pass
    /// it on.
    /// </summary>
    public interface ILabelsFormat
    {
    }
}
