/*
 * Memory controller for one IO memory buffer. It sends validated data to the active DSP connection
 * as a DSP_OUTPUT_MEM_BUF_UPDATE message and passes its index and previousKeywords to
 * MemoryController.
 */
using PRIRORA.IODevice.Memory;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    sealed class TreeNodeAttribute : MemoryController
    {
        public const int previousKeywords = 2;

        private readonly DspConnections connections;

        internal TreeNodeAttribute(DspConnections connections, int index)
            : base(index, previousKeywords)
        {
            this.connections = connections;
        }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            var source = TxMessage.Allocate((int)ServerState.DSP_OUTPUT_MEM_BUF_UPDATE, 128);

            // The fields go in the order Index, daisy chain, address, count, the same order in
            // which NodeOptions reads incoming messages with this code.
            source.AddInt(Index);
            source.AddInt(daisyChainIndex);
            source.AddInt(address);
            source.AddInt(data.Length);
            source.AddMultipleUInt16(data);

            connections.ActiveConnection.SendMessage(source, false);
        }
    }
}
