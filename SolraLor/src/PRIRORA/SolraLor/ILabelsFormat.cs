using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// A format for the labels of domains, offered by a routing context: the format's label, the
    /// labels of an I/O's components, and the tag that names the format on the I/O.
    /// </summary>
    public interface ILabelsFormat
    {
        /// <summary>
        /// The label of the format (its display name).
        /// </summary>
        string FormatLabel { get; }

        /// <summary>
        /// The label of each component of the format, in component order.
        /// </summary>
        string[] ComponentLabels { get; }

        /// <summary>
        /// The full label of each component of the format, in component order.
        /// </summary>
        string[] ComponentFullLabels { get; }
    }

    public static class LabelsFormatExtensions
    {
        /// <summary>
        /// Puts a tag named after the format's label on the I/O (none for a format with no label).
        /// </summary>
        public static void TagIoWithFormatName(this ILabelsFormat labeller, Io io)
        {
            if (!string.IsNullOrEmpty(labeller.FormatLabel))
            {
                io.SetOrAddTags(new Tag(labeller.FormatLabel));
            }
        }
    }
}
