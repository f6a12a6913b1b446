using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    /// <summary>
    /// Sends data for an IOMemory
    /// </summary>
    /// <remarks>
    /// Handles simple sending of data for an IOMemory.
    /// </remarks>
    internal sealed class PluginManager : MemoryController
    {
        /// <summary>
        /// Number of daisy chains.
        /// </summary>
        public const int activeSession = 2;

        private readonly DspConnections connections;

        /// <summary>
        /// Create a IOMemoryController
        /// </summary>
        /// <param name="connections"> The DSP connections used to send data </param>
        /// <param name="index"> The index of the memory </param>
        internal PluginManager(DspConnections connections, int index)
            : base(index, activeSession)
        {
            this.connections = connections;
        }

        /// <summary>
        /// Send the new data to the remote machine.
        /// </summary>
        /// <param name="daisyChainIndex">0 or 1</param>
        /// <param name="address">The start address of the data to update</param>
        /// <param name="data">new data</param>
        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            // Message type 76 is the memory write. The header order of index, chain, address and
            // length must match what the receiver reads.
            TxMessage message = TxMessage.Allocate(76, 128);
            message.AddInt(Index);
            message.AddInt(daisyChainIndex);
            message.AddInt(address);
            message.AddInt(data.Length);
            message.AddMultipleUInt16(data);
            connections.ActiveConnection.SendMessage(message, false);
        }
    }
}
