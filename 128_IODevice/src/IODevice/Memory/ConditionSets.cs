/*
 * Four abstract base classes each leave a few members abstract for subclasses and give every other
 * member a fixed result. FunctionInfoConditionSet builds on BlockOfMemory with null and 0 base
 * arguments. DriveListConditionSet throws NotSupportedException from Trace and TextEncoding. The
 * reader and writer bases answer bulk and string calls with false, null, empty strings or empty
 * arrays, so only single-word reads, ReadId and single-word writes come from subclasses.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System;
using System.Text;

// ReSharper disable once CheckNamespace
namespace PRIRORA.IODevice.Memory
{
    internal abstract class FunctionInfoConditionSet : BlockOfMemory
    {
        public abstract override ushort MaxWords { get; }

        protected FunctionInfoConditionSet()
            : base(null, 0)
        {
        }

        /// <summary>
        /// Returns 1 for any window and address without looking at either.
        /// </summary>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            return 1;
        }
    }

    internal abstract class DriveListConditionSet : IMemoryContext
    {
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }
        public abstract MemoryController MemoryController { get; }
        public abstract IDaisyChainable DaisyChainElement { get; }

        public SeverityTraceSource Trace
        {
            // Code reaching this object through IMemoryContext must not read Trace or
            // TextEncoding, or it gets this exception.
            get { throw new NotSupportedException(); }
        }

        public Encoding TextEncoding
        {
            get { throw new NotSupportedException(); }
        }

        protected DriveListConditionSet()
        {
        }
    }

    internal abstract class ServerSerializerConditionSet : IReadsMemory
    {
        public abstract ushort ReadMemory(uint address);

        public abstract ushort ReadId(uint address);

        public bool ConvertStringToWords(string theString, ushort maxWords, StringWriteStyles styles, out ushort[] result)
        {
            // The out parameter must be assigned, so result is null whenever false comes back.
            result = null;
            return false;
        }

        public string ConvertWordsToString(ushort[] words)
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns a new zero-length array for any length, never null.
        /// </summary>
        public ushort[] ReadMemory(uint address, uint length)
        {
            return new ushort[0];
        }

        public string ReadMemoryAsString(uint address, uint maxWords)
        {
            return string.Empty;
        }
    }

    internal abstract class OptionsEditorConditionSet : IWritesMemory
    {
        public abstract bool WriteMemory(uint address, ushort theInt);

        /// <summary>
        /// Only the single-word overload reaches a subclass; array and string writes store nothing
        /// and report false.
        /// </summary>
        public bool WriteMemory(uint address, ushort[] data)
        {
            return false;
        }

        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            return false;
        }
    }
}
