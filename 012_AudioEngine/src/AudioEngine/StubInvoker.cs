/*
 * Memory controller whose SendValidatedData override sends each write over the active DSP
 * connection as message 76. The message carries the controller index, daisy-chain index, address,
 * value count and the 16-bit values, in the same field order that StreamSettings reads from
 * message 77.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal sealed class StubInvoker : PRIRORA.IODevice.Memory.MemoryController
    {
        public const int captionID = 2;

        private readonly DspConnections dspConnections;

        internal StubInvoker(DspConnections connections, int index)
            : base(index, captionID)
        {
            this.dspConnections = connections;
        }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            TxMessage message = TxMessage.Allocate(76, 128);

            message.AddInt(Index);
            message.AddInt(daisyChainIndex);
            message.AddInt(address);
            message.AddInt(data.Length);
            message.AddMultipleUInt16(data);

            dspConnections.ActiveConnection.SendMessage(message, false);
        }
    }
}
