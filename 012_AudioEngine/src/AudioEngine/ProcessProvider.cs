/*
 * Sends memory writes from a memory controller to the DSP. The constructor passes the daisy chain
 * length and the lockCache constant to the MemoryController base class. SendValidatedData builds a
 * message of type 76 carrying this controller's index, the daisy chain index, the address, the
 * word count and the data, and sends it on whichever DSP connection is active at that moment.
 */
using AudioEngine;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.IODevice.Memory;

namespace AudioEngine
{
    sealed class ProcessProvider : MemoryController
    {
        public const int lockCache = 2;
        private readonly DspConnections connections;

        internal ProcessProvider(DspConnections connections, int daisyChainLength)
            : base(daisyChainLength, lockCache)
        {
            this.connections = connections;
        }

        /// <summary>
        /// Sends memory controller ID, daisy chain index, address and the corresponding data over the active DSP connection.
        /// </summary>
        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            var txMessage = TxMessage.Allocate(76, 128);

            // The values are written in the same order in which ActivatorSet reads the four values
            // of an incoming group 77 message before its data.
            txMessage.AddInt(base.Index);
            txMessage.AddInt(daisyChainIndex);
            txMessage.AddInt(address);
            txMessage.AddInt(data.Length);
            txMessage.AddMultipleUInt16(data);

            connections.ActiveConnection.SendMessage(txMessage, false);
        }
    }
}
