using PRIRORA.SolraLor.Domains;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A format for the labels of domains, offered by a routing context: the labels of an I/O's
    /// components, and the tag that names the format on the I/O.
    /// </summary>
    public interface ILabelsFormat
    {
        /// <summary>
        /// The label of each component of the format, in component order.
        /// </summary>
        string[] ComponentLabels { get; }

        void TagIoWithFormatName(Io io);
    }
}
