/*
 * Immutable carrier for one MIDI receive: the buffer, the byte count given with it and the
 * daisy-chain index of the sender. The array reference is stored as given, not copied.
 */
using System;

namespace PRIRORA.TalbeVik.IO
{
    public class MidiDataEventArgs : EventArgs
    {
        public MidiDataEventArgs(byte[] data, int length, int daisyChainIndex = 0)
        {
            _length = length;
            _daisyChainIndex = daisyChainIndex;
            _data = data;
        }

        public byte[] Data => _data;

        public int Length => _length;

        public int DaisyChainIndex => _daisyChainIndex;

        private readonly byte[] _data;
        private readonly int _length;
        private readonly int _daisyChainIndex;
    }
}
