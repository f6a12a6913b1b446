/*
 * Sends MIDI bytes for one connector index to the DSP as a command-83 message holding the index,
 * the daisy-chain index, the byte count and the bytes.
 */
using System.Diagnostics.CodeAnalysis;

using PRIRORA.TalbeVik.IO;

namespace PRIRORA.AudioEngineLib
{
    public class MidiDataController : MidiController
    {
        private const    int            kSendDataCommand = 83;
        private const    int            kMessageSize     = 128;

        private readonly DspConnections connections;

        internal MidiDataController(DspConnections connections, int index) : base(index)
        {
            this.connections = connections;
        }

        public override void SendData([SuppressMessage("Microsoft.Design", "CA1819", Justification = "May want to not have this as a byte[].")]
                                      byte[] data,
                                      int    daisyChainIndex = 0)
        {
            TxMessage message = TxMessage.Allocate(kSendDataCommand, kMessageSize);

            message.AddInt(Index);
            message.AddInt(daisyChainIndex);

            message.AddInt(data.Length);
            message.AddBytes(data, 0, data.Length);

            // ActiveConnection is read at send time, so the data goes to whichever connection is
            // active at that moment.
            connections.ActiveConnection.SendMessage(message, false);
        }
    }
}
