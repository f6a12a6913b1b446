/*
 * Gives four abstract bases that satisfy memory interfaces with fixed default results, leaving
 * subclasses to supply only a few abstract members. The context base throws on its trace and
 * encoding members. The reader and writer bases answer bulk and string calls with empty or false
 * results, so only single-word reads, id reads and single-word writes reach subclass code.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    // ReSharper disable All
    internal abstract class TemplateProviderOutlineAttribute : BlockOfMemory
    {
        public abstract override ushort MaxWords { get; }
        /// <summary>
        /// Passes null and 0 to the BlockOfMemory constructor.
        /// </summary>
        protected TemplateProviderOutlineAttribute() : base(null, 0) { }
        /// <summary>
        /// Ignores both arguments and always returns 1.
        /// </summary>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress) => 1;
    }
    internal abstract class StubInvokerOutlineAttribute : IMemoryContext
    {
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }
        /// <summary>
        /// Reading Trace or TextEncoding throws NotSupportedException.
        /// </summary>
        public PRIRORA.Severity.SeverityTraceSource Trace => throw new NotSupportedException();
        public System.Text.Encoding TextEncoding => throw new NotSupportedException();
        public abstract MemoryController MemoryController { get; }
        public abstract PRIRORA.IODevice.IDaisyChainable DaisyChainElement { get; }
        protected StubInvokerOutlineAttribute() { }
    }
    internal abstract class AddinOptionsOutlineAttribute : IReadsMemory
    {
        /// <summary>
        /// Always sets result to null and returns false.
        /// </summary>
        public bool ConvertStringToWords(string theString, ushort maxWords, PRIRORA.IODevice.StringWriteStyles styles, out ushort[] result) { result = null; return false; }
        public string ConvertWordsToString(ushort[] words) => string.Empty;
        public abstract ushort ReadMemory(uint address);
        /// <summary>
        /// Returns a zero-length array even when length is nonzero.
        /// </summary>
        public ushort[] ReadMemory(uint address, uint length) => new ushort[0];
        public abstract ushort ReadId(uint address);
        public string ReadMemoryAsString(uint address, uint maxWords) => string.Empty;
        protected AddinOptionsOutlineAttribute() { }
    }
    internal abstract class ConditionQueueOutlineAttribute : IWritesMemory
    {
        public abstract bool WriteMemory(uint address, ushort theInt);
        /// <summary>
        /// Returns false without calling the single-word WriteMemory.
        /// </summary>
        public bool WriteMemory(uint address, ushort[] data) => false;
        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, PRIRORA.IODevice.StringWriteStyles styles) => false;
        protected ConditionQueueOutlineAttribute() { }
    }
}
