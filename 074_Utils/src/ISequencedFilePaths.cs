using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Interface for composers that produce a sequence of file paths
    /// </summary>
    public interface ISequencedFilePaths
    {
        /// <summary>
        /// The file path sequence number of the composer.
        /// </summary>
        IEnumerable<ulong> SequenceNumbers { get; }

        /// <summary>
        /// Read a log file path and compose the next log path in the sequence.
        /// </summary>
        string ComposePath(ulong token);
    }
}
