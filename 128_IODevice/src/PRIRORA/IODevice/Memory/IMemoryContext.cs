using PRIRORA.SolraLor;
using PRIRORA.Severity;
using System.Text;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// The methods and properties that a shared memory client can use to discover information about
    /// the memory space in which they are working. This provides an abstraction of a general bus to
    /// IO memory use.
    ///
    /// In order to keep the logic of separation, this interface is designed to be QTM-independent,
    /// in case it later migrates to a separate namespace (I/ODevice.AbstractMemory).
    ///
    /// <summary>
    /// Exposes a read-only interface to internals of the Memory Support library, with additional
    /// QTM extensions on byte order, string endcoding, and device order.
    /// </summary>
    /// </summary>
    public interface IMemoryContext
    {
        /// <summary>
        /// For emitting alarms, warnings, and debug/unimplemented messages.
        /// </summary>
        SeverityTraceSource Trace { get; }

        /// <summary>
        /// Available according to implementation.
        /// </summary>
        Encoding TextEncoding { get; }

        /// <summary>
        /// The number of 1024-block intervals in this device. Each 1024 WORDs of potential memory is simply
        /// a window through which we translate the 43 external connector.
        /// </summary>
        uint BlockSize { get; }

        /// <summary>
        /// The base offset for operations in the block.
        /// </summary>
        uint BlockOffset { get; }

        /// <summary>
        /// The controller for the whole connector, shared by every daisy chained device on it; use
        /// DaisyChainElement for per-device properties.
        /// </summary>
        MemoryController MemoryController { get; }

        /// <summary>
        /// Expose a programmable interface to the I/O
        /// device's DaisyChain element. This provides
        /// properties about individual devices (as opposed
        /// to the overall connector 43 which is represented
        /// by <see cref="IMemoryContext.MemoryController"/>).
        /// </summary>
        IDaisyChainable DaisyChainElement { get; }
    }


}
