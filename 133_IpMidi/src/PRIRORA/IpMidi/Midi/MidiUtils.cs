/*
 * Static helpers for MIDI values. They give random values from one shared Random created in the
 * static constructor, check the 0 to 127 range, pack ints into bytes and join message encodings in
 * order.
 */
using System.Collections.Generic;
using System.Linq;
using System;


namespace PRIRORA.IpMidi.Midi
{
    public static class MidiUtils
    {
        static MidiUtils()
        {
            rand_ = new Random();
        }


        private static readonly Random rand_;



        /// <returns>
        /// A random number in [0..128)
        /// </returns>
        public static byte RandomMidiValue()
        {
            return (byte) rand_.Next(0, 128);
        }


        public static int RandomPositiveInteger()
        {
            // The upper bound is exclusive, so the result is 0 to Int32.MaxValue - 1.
            return rand_.Next(0, Int32.MaxValue);
        }


        public static byte RandomHexDigit()
        {
            return (byte) rand_.Next(0, 16);
        }


        public static bool ValidMidiValue(int n)
        {
            return (n >= 0) && (n < 128);
        }


        public static byte[] MakeByteArray(params int[] ints)
        {
            var byteList = new byte[ints.Length];
            for (int i = 0; i < ints.Length; ++i)
            {
                // The cast keeps only the low eight bits, so 300 becomes 44 and -1 becomes 255.
                byteList[i] = (byte)ints[i];
            }
            return byteList;
        }


        public static byte[] MidiMsgsToBinary(List<MidiMessage> midiMsgs)
        {
            // A single message returns its own array. Otherwise the encodings are joined in list
            // order, and an empty list gives an empty array.
            if (midiMsgs.Count == 1)
                return midiMsgs[0].ToBinary();


            var byteList = new List<byte>();
            foreach (var midiMessage in midiMsgs)
            {
                byteList.AddRange(midiMessage.ToBinary());
            }


            return byteList.ToArray();
        }
    }
}
