namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A format for the labels of domains, offered by a routing context.
    /// </summary>
    public interface ILabelsFormat
    {
        /// <summary>
        /// The label of each component of the format, in component order.
        /// </summary>
        string[] ComponentLabels { get; }
    }
}
