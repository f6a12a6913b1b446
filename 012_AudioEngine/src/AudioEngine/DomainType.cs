/*
 * A memory controller, built with the constant 2 passed to its base, that sends each validated
 * write to the DSP over whichever connection is active at the moment of sending.
 */
namespace AudioEngine
{
    using System;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.UtilsLib;

    using TxMessage = PRIRORA.AudioEngineLib.TxMessage;

    internal sealed class DomainType : MemoryController
    {
        public const int outputID = 2;

        private readonly DspConnections connections;

        internal DomainType(DspConnections connections, int index)
            : base(index, outputID)
        {
            this.connections = connections;
        }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            // Layout: controller index, daisy-chain index, address, word count, then the 16-bit
            // words; the header order matches the one ControlOptions reads from push messages.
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
