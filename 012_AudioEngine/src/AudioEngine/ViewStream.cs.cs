using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    /// <summary>
    /// For a given MemoryNum attached to this Device and parent connection,
    /// forwards memory writes to that parent connection 
    /// </summary>
    internal sealed class ViewStream : MemoryController
    {
        /// <summary>
        /// Number of pushable memories available.
        /// </summary>
        public const int MemoryCount = 2;

        /// <summary>
        /// The parent connection we forward memory writes to
        /// </summary>
        private readonly DspConnections _parentConnection;

        /// <summary>
        /// The memory number and MemoryCount go to the base class; the parent is kept so each send
        /// uses whichever connection is active at that moment.
        /// </summary>
        internal ViewStream(DspConnections parentConnection, int memoryNum)
            : base(memoryNum, MemoryCount)
        {
            _parentConnection = parentConnection;
        }

        /// <summary>
        /// Sends the memory write to the DSP through the active connection of _parentConnection.
        /// </summary>
        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            // The 76 is passed to Allocate with 128; the fields below must stay in this order
            // because the receiving side reads them positionally.
            var txMessage = TxMessage.Allocate(76, 128);
            txMessage.AddInt(Index);
            txMessage.AddInt(daisyChainIndex);
            txMessage.AddInt(address);
            // The length is written before the values so the receiver knows how many 16-bit words
            // follow.
            txMessage.AddInt(data.Length);
            txMessage.AddMultipleUInt16(data);

            // The active connection is looked up on every send, so writes follow a change of
            // connection.
            _parentConnection.ActiveConnection.SendMessage(txMessage, false);
        }
    }
}
