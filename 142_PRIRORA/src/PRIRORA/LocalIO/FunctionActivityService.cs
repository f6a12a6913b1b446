/*
 * Provides the memory context for one IO memory controller of the audio engine singleton. The
 * constructor looks up the controller by index, then creates a ReaderWriter bound to this context.
 * The other members return fixed settings: UTF-16 text, 1024-unit blocks starting at offset 0, no
 * daisy chain element, and the IO driver's trace source.
 */
using System;
using System.Text;
using JetBrains.Annotations;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Memory context for an IO memory controller of the <see cref="AudioEngine"/>
    /// </summary>
    [PublicAPI]
    internal sealed class FunctionActivityService : IMemoryContext
    {
        #region Readonly Fields

        private readonly MemoryController memoryController;
        private readonly ReaderWriter readerWriter;

        #endregion Readonly Fields

        #region Constructors

        public FunctionActivityService(int index)
        {
            // Assigned first, so the controller is already stored before this is handed to
            // ReaderWriter on the next line.
            memoryController = ListNodeAndClonePane.GetIOMemoryController(index);
            readerWriter = new ReaderWriter(this);
        }

        #endregion Constructors

        [NotNull]
        public static AudioEngine ListNodeAndClonePane
        {
            // Every instance reads from the one static AudioEngine.Instance rather than holding
            // its own engine.
            get { return AudioEngine.Instance; }
        }

        [NotNull]
        public ReaderWriter EnableTextFileAndClonePane
        {
            get { return readerWriter; }
        }
        [NotNull]
        public Encoding TextEncoding
        {
            // Encoding.Unicode is UTF-16 little-endian.
            get { return Encoding.Unicode; }
        }
        public uint BlockSize
        {
            get { return 1024; }
        }
        public uint BlockOffset
        {
            get { return 0; }
        }

        public MemoryController MemoryController
        {
            get { return memoryController; }
        }

        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            // Explicit interface member returning null, so this context has no daisy chain
            // element.
            get { return null; }
        }

        public SeverityTraceSource Trace
        {
            get { return InternalIODriver.Trace; }
        }
    }
}
