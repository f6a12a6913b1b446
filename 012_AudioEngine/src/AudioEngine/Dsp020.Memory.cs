/*
 * Sends validated memory writes for one memory index to the DSP. The base MemoryController is
 * built with this loader's index and a fixed length. SendValidatedData packs the write into an
 * outbound message and sends it on the currently active connection.
 */
namespace AudioEngine
{
    using PRIRORA.AudioEngineLib;

    using PRIRORA.IODevice.Memory;

    internal sealed class MenuItemLoader : MemoryController
    {
        public const int MemoryLength = 2;

        /// <summary>
        /// The owning reference to the parent <see cref="DspConnections"/>.
        /// </summary>
        private readonly DspConnections dspConnections;
         
        internal MenuItemLoader(DspConnections dspConnections, int index)
            : base(index, MemoryLength)
        {
            this.dspConnections = dspConnections;
        }

        protected override void SendValidatedData(int daisyChainIndex, int address, ushort[] data)
        {
            // The message header carries memory index, daisy-chain index, address and length, the
            // same order that XmlFileConverter reads from incoming memory messages. The data
            // follows as 16-bit values.
            TxMessage message = TxMessage.Allocate(76, 128);
            message.AddInt(this.Index);
            message.AddInt(daisyChainIndex);
            message.AddInt(address);
            message.AddInt(data.Length);
            message.AddMultipleUInt16(data);

            // Sending goes through ActiveConnection at the moment of the call, so writes follow
            // whichever connection is active then.
            this.dspConnections.ActiveConnection.SendMessage(message, false);
        }
    }
}
