using System.Collections.Generic;

namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// Names the files of a rotated set: each file is identified by a sequence number.
    /// </summary>
    public interface IComposesSequencedFilePaths
    {
        /// <summary>The sequence numbers of the files that exist when rotation starts.</summary>
        IEnumerable<ulong> InitialSequenceNumbers { get; }

        /// <summary>The path of the file with the given sequence number.</summary>
        string ComposeFilePath(ulong sequenceNumber);
    }
}
