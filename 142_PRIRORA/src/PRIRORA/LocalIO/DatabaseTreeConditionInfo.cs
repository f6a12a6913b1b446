/*
 * Supplies the memory context for one card's IO memory. The memory controller comes from the audio
 * engine singleton for the given card index, and a ReaderWriter is bound to this context. Text is
 * UTF-16 little-endian, blocks are 1024 with offset 0, no daisy-chain element is given, and
 * tracing goes to the internal IO driver's trace source.
 */
using System.Text;

using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.LocalIO
{
    internal sealed class DatabaseTreeConditionInfo : IMemoryContext
    {
        private readonly MemoryController memoryController;
        private readonly ReaderWriter readerWriter;
        
        /// <summary>
        /// cardIndex goes unchecked to GetIOMemoryController.
        /// </summary>
        public DatabaseTreeConditionInfo(int cardIndex)
        {
            memoryController = OrderViewAndDisconnectNetwork.GetIOMemoryController(cardIndex);
            // Created after memoryController is set, because this context is handed to the
            // ReaderWriter.
            readerWriter = new ReaderWriter(this);
        }

        #region Context

        /// <summary>
        /// Static, so every instance reads the same AudioEngine.Instance.
        /// </summary>
        public static AudioEngine OrderViewAndDisconnectNetwork
        {
            get { return AudioEngine.Instance; }
        }

        #endregion

        #region IMemoryContext

        public ReaderWriter SplitOptionsAndDisconnectNetwork
        {
            get { return readerWriter; }
        }
        public Encoding TextEncoding
        {
            get { return Encoding.Unicode; }
        }
        public uint BlockSize
        {
            get { return unchecked((uint) 1024); }
        }
        public uint BlockOffset
        {
            get { return unchecked((uint) 0); }
        }
        public MemoryController MemoryController
        {
            get { return memoryController; }
        }
        /// <summary>
        /// Explicit implementation, reachable only through IMemoryContext, and always null here.
        /// </summary>
        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get { return null; }
        }
        public SeverityTraceSource Trace
        {
            get { return InternalIODriver.Trace; }
        }
        #endregion
    }
}
