using System;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Abstract class that represents a block of memory in the device’s memory map. 
    /// </summary>
    public abstract class BlockOfMemory : HardwareObject, ILocallyAddressable
    {
        #region IContext interface

        /// <summary>
        /// Context provided to a memory block
        /// </summary>
        /// <remarks>
        /// Rather than just have a device driver which holds several interrelated bits of information,
        /// a <see cref="BlockOfMemory"/> has an IContext object. This should promote testability and reuse. </remarks>
        public interface IContext
        {
            /// <summary>
            /// Shared trace output for every block in this context.
            /// </summary>
            SeverityTraceSource
Trace { get; }

            /// <summary>
            /// Can we connect to the DAS i.e. is the DAS system hardware and associated network stuff link OK?
            /// </summary>
            bool CanWriteToMemory { get; }

            /// <summary>
            /// Reader and writer come from the context, so blocks in the same context share one
            /// connection to memory.
            /// </summary>
            IReadsMemory MemoryReader { get; }
            IWritesMemory MemoryWriter { get; }
        }

        #region Context-related properties

        /// <summary>
        /// Gets the <see cref="IContext"/> to which this block of memory belongs
        /// </summary>
        public IContext Context { get; private set; }

        /// <summary>
        /// Get the trace source for the context that this block of memory belongs to
        /// </summary>
        public SeverityTraceSource Trace => Context?.Trace;

        /// <summary>
        /// Get the memory reader that this block of memory uses
        /// </summary>
        public IReadsMemory MemoryReader => Context?.MemoryReader;

        /// <summary>
        /// Get the memory writer that this block of memory uses
        /// </summary>
        public IWritesMemory MemoryWriter => Context?.MemoryWriter;

        /// <summary>
        /// Can this block of memory be written to, i.e. can it indirectly write to the DAS
        /// </summary>
        public bool CanBeWrittenTo => Context?.CanWriteToMemory == true;

        #endregion

        #endregion

        /// <summary>
        /// The maximum number of words in this block
        /// </summary>
        public abstract UInt16 MaxWords { get; }

        /// <summary>
        /// Gets the local address of this block of memory
        /// </summary>
        /// <value>
        /// The local address.
        /// </value>
        public UInt32 LocalAddress { get; }

        /// <summary>
        /// Determines whether blocks of memory are different.
        /// </summary>
        /// <param name="first">The first block of memory.</param>
        /// <param name="second">The second block of memory.</param>
        /// <returns><c>true</c> if the blocks of memory are different; otherwise, <c>false</c>.</returns>
        public static bool AreDifferent(UInt16[] first, UInt16[] second)
        {
            // Only the common length is compared, so arrays with equal prefixes but different
            // lengths count as not different, and two empty arrays give false.
            for (var i = 0; i < first.Length && i < second.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Handles that the memory window has been changed.  Any unread values are thrown away, and the appropriate 
        /// fields and properties updated.
        /// </summary>
        public abstract UInt16 HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress);

        /// <summary>
        /// Initialises a new instance of <see cref="BlockOfMemory"/> class.
        /// </summary>
        /// <param name="context">The memory context of this word.</param>
        /// <param name="localAddress">The local block address.</param>
        protected BlockOfMemory(IContext context, uint localAddress)
        {
            // Context may be null; every context-derived property then yields null, and
            // CanBeWrittenTo yields false.
            Context = context;
            LocalAddress = localAddress;
        }

        #region Disposal

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Dropping the context on dispose makes CanBeWrittenTo false and Trace,
                // MemoryReader and MemoryWriter null from then on.
                if (disposing)
                {
                    // Only clear managed data, not unmanaged data
                    Context = null;
                }
            }
            finally
            {
                // Runs in finally so the base disposal happens even if clearing the context
                // throws.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
