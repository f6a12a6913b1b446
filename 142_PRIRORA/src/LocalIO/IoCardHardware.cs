/*
 * Adapts the I/O memory controller of one card to IMemoryContext. The controller comes from the
 * audio engine singleton for the given card index, and a ReaderWriter is built over this context.
 * The context reports UTF-16 text, fixed block values and no daisy-chain element.
 */
namespace LocalIO
{
    using System.Text;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;

    using PRIRORA.AudioEngineLib;

    using PRIRORA.LocalIO;

    using PRIRORA.Severity;

    sealed class IoCardHardware : IMemoryContext
    {
        readonly MemoryController m_memoryController;
        readonly ReaderWriter       m_memoryReaderWriter;

        public IoCardHardware(int cardIndex)
        {
            // The controller is assigned before the ReaderWriter is created, so it is already set
            // if the ReaderWriter reads this context while it is being built. RouterCardHost
            // passes the MADI connector's Index here, not its router card index.
            m_memoryController = DspDriver.GetIOMemoryController(cardIndex);
            m_memoryReaderWriter = new ReaderWriter(this);
        }

        public static AudioEngine DspDriver
        {
            get { return AudioEngine.Instance; }
        }

        public ReaderWriter MemoryReaderWriter
        {
            get { return m_memoryReaderWriter; }
        }

        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian.
        /// </summary>
        public Encoding TextEncoding
        {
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
            get { return m_memoryController; }
        }

        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            // The internal I/O driver doesn't have a DaisyChainElement
            get { return null; }
        }

        /// <summary>
        /// Shares the static trace source of InternalIODriver, so messages from every card's memory
        /// context go to one source.
        /// </summary>
        public SeverityTraceSource Trace
        {
            get { return InternalIODriver.Trace; }
        }
    }
}
