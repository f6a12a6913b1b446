using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    internal class AssemblyInfoAttribute : Attribute { public AssemblyInfoAttribute(string str) { } }

    /// <summary>
    /// Abstract block of memory without a context, which reports every memory change as one word handled.
    /// </summary>
    internal abstract class EmptyBlockOfMemory : BlockOfMemory
    {
        /// <summary>
        /// Each concrete empty block still has to state its size.
        /// </summary>
        public abstract override ushort MaxWords { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyBlockOfMemory"/> class.
        /// </summary>
        protected EmptyBlockOfMemory()
            : base(null, 0)
        {
        }

        /// <summary>
        /// Handles that the memory window has been changed.
        /// </summary>
        /// <param name="memoryWindow">The memory window.</param>
        /// <param name="localAddress">The local address.</param>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            // Always reports one word handled and ignores the window and the address.
            return 1;
        }
    }

    /// <summary>
    /// Contains all of the sections of the device’s memory map which are public.
    /// 
    /// Warning: BlockSize and BlockOffset between instances of IMemoryContext may vary, to account for eg unmapped sections
    /// </summary>
    internal abstract class MemoryContextBase : IMemoryContext
    {
        /// <summary>
        /// Size and offset are left to each context because they may differ between instances.
        /// </summary>
        public abstract uint BlockSize { get; }

        public abstract uint BlockOffset { get; }

        public abstract MemoryController MemoryController { get; }

        public abstract IDaisyChainable DaisyChainElement { get; }

        /// <summary>
        /// Gets the trace object where trace output can be sent.
        /// </summary>
        /// <value>
        /// The trace object.
        /// </value>
        public SeverityTraceSource Trace => throw new NotSupportedException();

        public System.Text.Encoding TextEncoding => throw new NotSupportedException();

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryContextBase"/> class.
        /// </summary>
        protected MemoryContextBase()
        {
        }
    }

    /// <summary>
    /// Gives methods to read raw words directly from the device’s memory map
    /// </summary>
    internal abstract class MemoryReaderBase : IReadsMemory
    {
        /// <summary>
        /// Reads a word from the device’s memory map
        /// </summary>
        /// <param name="address">The address to read from</param>
        /// <returns>The word at that address</returns>
        public abstract UInt16 ReadMemory(UInt32 address);

        /// <summary>
        /// Reads an id word from the device’s memory map
        /// </summary>
        /// <param name="address">The address to read from</param>
        /// <returns>The word at that address</returns>
        public abstract UInt16 ReadId(UInt32 address);

        protected MemoryReaderBase()
        {
        }

        /// <summary>
        /// Converts a string into words; not supported here.
        /// </summary>
        /// <param name="theString">The string representation.</param>
        /// <param name="maxWords">The maximum number of words to allow in the block of memory</param>
        /// <param name="styles">The styles to use in conversion</param>
        /// <param name="result">Always <c>null</c></param>
        /// <returns>Always <c>false</c></returns>
        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out UInt16[] result)
        {
            // Conversions, block reads and string reads do nothing here. Only the single-word
            // ReadMemory and ReadId overloads are left to derived types.
            result = null;
            return false;
        }

        /// <summary>
        /// Converts DAS words into a string; not supported here.
        /// </summary>
        /// <param name="words">The words.</param>
        /// <returns>An empty string</returns>
        public string ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }

        /// <summary>
        /// Reads a block of memory; not supported here.
        /// </summary>
        /// <param name="address">The address from which to read</param>
        /// <param name="length">The number of <see cref="UInt16"/> to read</param>
        /// <returns>An empty array</returns>
        public ushort[] ReadMemory(uint address, uint length)
        {
            // An empty array, not null, so callers can check Length without a null test.
            return new UInt16[0];
        }

        /// <summary>
        /// Reads the memory as string; not supported here.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="maxWords">The maximum words.</param>
        /// <returns>An empty string</returns>
        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gives methods to write raw words directly to the device’s memory map
    /// </summary>
    internal abstract class MemoryWriterBase : IWritesMemory
    {
        /// <summary>
        /// Writes a word to the devices memory map.
        /// </summary>
        /// <param name="address">The address to write to</param>
        /// <param name="theInt">The word to write</param>
        /// <returns><c>true</c> if the value was written, otherwise <c>false</c></returns>
        /// <remarks>For a device that can not publish a memory map, this should return <c>false</c></remarks>
        public abstract bool WriteMemory(UInt32 address, UInt16 theInt);

        protected MemoryWriterBase()
        {
        }

        /// <summary>
        /// Writes a block of memory; not supported here.
        /// </summary>
        /// <param name="address">The address to write to</param>
        /// <param name="data">The data to be written</param>
        /// <returns>Always <c>false</c></returns>
        public bool WriteMemory(UInt32 address, UInt16[] data)
        {
            // Block and string writes always fail here. Only single-word writes are left to
            // derived types.
            return false;
        }

        /// <summary>
        /// Writes the specified string to the DAS; not supported here.
        /// </summary>
        /// <param name="address">The address to write to</param>
        /// <param name="theString">The string to write</param>
        /// <param name="maxWords">The maximum words to allow for the string</param>
        /// <param name="styles">The styles to apply for conversion of the string.</param>
        /// <returns>Always <c>false</c></returns>
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            return false;
        }
    }
}
