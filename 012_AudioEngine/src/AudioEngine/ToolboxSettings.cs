using PRIRORA.IODevice.Memory;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Sends validated IO memory data to the active connection.
    /// </summary>
    internal sealed class ToolboxSettings : MemoryController
    {
        /// <summary>
        /// The number of memories managed.
        /// </summary>
        public const int IOMemoryCount = 2;

        /// <summary>
        /// The connection manager, i.e. where to send the data.
        /// </summary>
        private readonly DspConnections _connections;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connections">The <see cref="DspConnections"/> object used to send data.</param>
        /// <param name="ioMemoryIndex">The index of the memory subsystem managed.</param>
        internal ToolboxSettings(DspConnections connections, int ioMemoryIndex)
            : base(ioMemoryIndex, IOMemoryCount)
        {
            _connections = connections;
        }

        /// <summary>
        /// Message 76 field order is memory index, daisy-chain index, address, word count, then the
        /// 16-bit words. The receiver relies on this order.
        /// </summary>
        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            var txMessage = TxMessage.Allocate(76, 128);
            txMessage.AddInt(Index);
            txMessage.AddInt(daisyChainIndex);
            txMessage.AddInt(address);
            txMessage.AddInt(data.Length);
            txMessage.AddMultipleUInt16(data);
            // Always goes to whichever connection is active at call time, not to a fixed one.
            _connections.ActiveConnection.SendMessage(txMessage, false);
        }
    }
}
