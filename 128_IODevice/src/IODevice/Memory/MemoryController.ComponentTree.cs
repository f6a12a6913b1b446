/*
 * Declares an abstract IMemoryContext base: derived classes supply the memory controller,
 * daisy-chain element, block size and block offset.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.Utils;
using System;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class ComponentTreeEditorSerializer : IMemoryContext
    {
        protected ComponentTreeEditorSerializer()
        {
        }

        public abstract MemoryController MemoryController { get; }

        /// <summary>
        /// Reading Trace or TextEncoding on any instance throws NotSupportedException, so callers
        /// must not rely on these two members.
        /// </summary>
        public SeverityTraceSource Trace { get => throw new NotSupportedException(); }
        public abstract IDaisyChainable DaisyChainElement { get; }
        public System.Text.Encoding TextEncoding { get => throw new NotSupportedException(); }
        public abstract uint BlockSize { get; }
        public abstract uint BlockOffset { get; }
    }
}
