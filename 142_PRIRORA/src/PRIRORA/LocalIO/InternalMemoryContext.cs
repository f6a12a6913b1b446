/*
 * Gives one audio-engine IO its memory-access context: the constructor fetches that IO's
 * MemoryController from the AudioEngine singleton and builds a ReaderWriter over this context.
 * Reads and writes use fixed 1024-unit blocks at offset zero and UTF-16 text, with no daisy-chain
 * element.
 */
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;

namespace PRIRORA.LocalIO
{
    internal sealed class InternalMemoryContext : IMemoryContext
    {
        public InternalMemoryContext(int ioIndex)
        {
            this.memoryController = InternalMemoryContext.AudioEngine.GetIOMemoryController(ioIndex);
            // The memory controller is assigned first, so the context is fully populated before it
            // is handed to ReaderWriter.
            this.readerWriter = new ReaderWriter(this);
        }

        public static AudioEngine AudioEngine
        {
            get
            {
                return AudioEngine.Instance;
            }
        }

        public ReaderWriter ReaderWriter
        {
            get
            {
                return this.readerWriter;
            }
        }

        public Encoding TextEncoding
        {
            get
            {
                // Encoding.Unicode is UTF-16 little-endian, two bytes per character.
                return System.Text.Encoding.Unicode;
            }
        }

        public uint BlockSize
        {
            get
            {
                return 1024u;
            }
        }

        public uint BlockOffset
        {
            get
            {
                return 0u;
            }
        }

        public MemoryController MemoryController
        {
            get
            {
                return this.memoryController;
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is visible only through
        /// IMemoryContext.
        /// </summary>
        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get
            {
                return null;
            }
        }

        public SeverityTraceSource Trace
        {
            get
            {
                return InternalIODriver.Trace;
            }
        }

        private readonly MemoryController memoryController;

        private readonly ReaderWriter readerWriter;
    }
}
