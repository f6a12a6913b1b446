/*
 * Base for a numbered MIDI connector: a subclass feeds incoming bytes to ReceivedMidiData, which
 * wraps them with their length and daisy-chain index and raises ReceivedData, while outgoing bytes
 * go through the subclass's SendData.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.IO
{
    public abstract class MidiController
    {
        protected MidiController(int connectorNum)
        {
            _index = connectorNum;
        }

        public int Index => _index;

        public event EventHandler<MidiDataEventArgs> ReceivedData;

        public void ReceivedMidiData(int daisyChainIndex, int length, byte[] data)
        {
            var mdEvent = new MidiDataEventArgs(data, length, daisyChainIndex);
            OnReceivedMidiData(mdEvent);
        }

        public abstract void SendData(byte[] data, int daisyChainIndex = 0);

        private void OnReceivedMidiData(MidiDataEventArgs e)
        {
            // The delegate is copied first so that an unsubscribe on another thread cannot null it
            // between the check and the call.
            var receivedData = ReceivedData;
            receivedData?.Invoke(this, e);
        }

        private readonly int _index;
    }
}
