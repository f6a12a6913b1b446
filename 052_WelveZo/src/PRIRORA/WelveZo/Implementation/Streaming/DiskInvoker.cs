using System.Collections.Generic;

namespace PRIRORA.WelveZo.Implementation.Streaming
{
    /// <summary>
    /// Interface for encoding various data types to 32-bit words (information units).
    /// </summary>
    internal interface DiskInvoker
    {
        /// <summary>
        /// Gets the word that is used by this provider to separate [printing] contexts
        /// and to clear a register to a known state.
        /// </summary>
        uint PrintContextAndClearCommand { get; }


        /// <summary>
        /// Scans the specified words and splits the sequence of words into
        /// subsequences by the "printing context and clear command" word.
        /// </summary>
        IEnumerable<uint> SplitContextAndClearCommand(IEnumerable<uint> words);
    }
}
