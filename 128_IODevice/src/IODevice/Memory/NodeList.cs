using System.Text;
using PRIRORA.Severity;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Read and write words to local memory
    /// </summary>
    /// <remarks>
    /// All memory methods deal with 16-bit words
    /// </remarks>
    [PublicAPI]
    public interface NodeList
    {
        /// <summary>
        /// Trace output for memory conversions and accesses.
        /// </summary>
        SeverityTraceSource Trace { get; }

        /// <summary>
        /// Encoding of strings in local memory
        /// </summary>
        Encoding EditQueue { get; }

        /// <summary>
        /// Max memory size
        /// </summary>
        uint OrderMemory { get; }

        /// <summary>
        /// Full address of local memory
        /// </summary>
        uint ChangeForm { get; }

        /// <summary>
        /// Emulator to execute read and write methods on
        /// </summary>
        Window UncheckDrive { get; }

        /// <summary>
        /// Device that controls memory
        /// </summary>
        TextFileResolver SaveDrive { get; }
    }
}
