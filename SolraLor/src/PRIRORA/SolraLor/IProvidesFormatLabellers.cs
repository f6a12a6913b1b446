using PRIRORA.NetworkTypes;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// The program's source of format labellers, which it registers with
    /// <see cref="FormatLabellersProviderRegistry"/>.
    /// </summary>
    public interface IProvidesFormatLabellers
    {
        /// <summary>
        /// The labeller of the format of the id; null for an unknown format.
        /// </summary>
        ILabelsFormat GetLabellerForFormat(FormatId formatId);
    }
}
