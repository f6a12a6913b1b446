using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    /// Various MIDI-related utilities.
    /// </summary>
    public static class MidiUtils
    {
        public enum MidiProtocolVersion
        {
            Unknown = 0,
            VersionOne = 1,
            VersionTwo = 2
        }

        /// <summary>
        /// The version is fixed once per process at type load; every channel message encodes in
        /// this format.
        /// </summary>
        public static readonly MidiProtocolVersion MidiVersion = ProcessUtil.MacOsVersion >= MacOsVersion.Mojave ? MidiProtocolVersion.VersionTwo : MidiProtocolVersion.VersionOne;

        // This interface is only valid on the Mac, don't send MidiUMP for Win, Linux, etc.
        private static readonly bool m_IsUmpLittleEndian;

        public const int UmpWordSize = 4;
        public const int UmpSysExSize = 8;

        private static readonly Random m_Random = new Random();

        /// <summary>
        /// True if UMP is little endian.
        /// </summary>
        public static bool IsUmpLittleEndian
        {
            get { return m_IsUmpLittleEndian; }
        }

        static MidiUtils()
        {
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.MacOS)
            {
                // Packet byte order follows the host only on the Mac; elsewhere it is always
                // big-endian order.
                m_IsUmpLittleEndian = BitConverter.IsLittleEndian;
            }
            else
            {
                m_IsUmpLittleEndian = false;
            }
        }

        /// <summary>
        /// Get a valid MIDI value: [0, 127]
        /// </summary>
        public static byte RandomMidiValue()
        {
            return (byte)m_Random.Next(0, 128);
        }

        /// <summary>
        /// Get a random non-negative integer: [0, MaxValue)
        /// </summary>
        public static int RandomPositiveInteger()
        {
            // Random.Next excludes its upper bound, so int.MaxValue itself is never returned.
            return m_Random.Next(0, int.MaxValue);
        }

        /// <summary>
        /// Get a valid hexadecimal digit: [0, F]
        /// </summary>
        public static byte RandomHexDigit()
        {
            return (byte)m_Random.Next(0, 16);
        }

        /// <summary>
        /// Test if integer is a valid MIDI value: [0, 127]
        /// </summary>
        /// <param name="n">n to test.</param>
        /// <returns>true if n is between [0, 127]</returns>
        public static bool ValidMidiValue(int n)
        {
            return (n >= 0) && (n < 128);
        }

        /// <summary>
        /// Make isolated, single, byte[] containing "Channel" message with associated data.
        /// </summary>
        /// <param name="msgId">MIDI command.</param>
        /// <param name="data1">MIDI data 1.</param>
        /// <param name="nullableData2">Midi data 2, may be set to null</param>
        /// <returns>Byte[] containing message (and associated data).</returns>
        public static byte[] MakeChannelMessageByteArray(int msgId, int data1, int? nullableData2 = null)
        {
            var haveValidData2 = nullableData2.HasValue;

            if (MidiVersion == MidiProtocolVersion.VersionOne)
            {
                // this is MIDI 1.0
                if (!haveValidData2)
                {
                    return new[] { (byte)msgId, (byte)data1 }; // unfortunately int doesn't convert well in C# to byte[], but this does work
                }
                return new[] { (byte)msgId, (byte)data1, (byte)nullableData2.Value }; // unfortunately int doesn't convert well in C# to byte[], but this does work
            }
            if (MidiVersion == MidiProtocolVersion.VersionTwo)
            {
                // This is MIDI 2.0 - the  UMP format
                var data2 = nullableData2.GetValueOrDefault();
                // This gives the first packet byte 0x20: the high nibble 2 and group 0.
                var umpFirstByte = MakeOneByteFromTwoNibbles(0x02, 0x00);
                if (IsUmpLittleEndian)
                {
                    // Little-endian form reverses the 4-byte word. For example, NoteOn 0x93 60 100
                    // gives 64 3C 93 20 instead of 20 93 3C 64.
                    return new[] { (byte)data2, (byte)data1, (byte)msgId, umpFirstByte };
                }
                return new[] { umpFirstByte, (byte)msgId, (byte)data1, (byte)data2 };
            }
            // Unknown is never chosen by the initializer, so this is reached only if MidiVersion
            // becomes Unknown.
            throw new InvalidOperationException("Unhandled MIDIVersion.");
        }

        /// <summary>
        /// Converts a sequence of MIDI messages into a stream of the binary data.  The list
        /// of MIDI messages could contain SysEx / MMC messages.
        /// </summary>
        /// <param name="midiMsgs"></param>
        /// <returns></returns>
        public static byte[] MidiMsgsToBinary(List<MidiMessage> midiMsgs)
        {
            // A single message returns its own array without copying; null or empty lists are not
            // special-cased (empty returns an empty array).
            if (midiMsgs.Count == 1)
            {
                return midiMsgs[0].ToBinary();
            }
            var buildList = new List<byte>();
            foreach (var midiMsg in midiMsgs)
            {
                buildList.AddRange(midiMsg.ToBinary());
            }

            return buildList.ToArray();
        }

        /// <summary>
        /// Combines two integers (each between 0 and 15 (F)) into a one byte value, hhhhllll
        /// </summary>
        /// <param name="highOrderNibble">Value between 0 and 15 (F).</param>
        /// <param name="lowOrderNibble">Value between 0 and 15 (F).</param>
        /// <returns>Value between 0 and 255 (FF).</returns>
        public static byte MakeOneByteFromTwoNibbles(int highOrderNibble, int lowOrderNibble)
        {
            PriroraAssert.Assert(CheckComponent(highOrderNibble) && CheckComponent(lowOrderNibble), "Either highOrderNibble or lowOrderNibble not in valid 4 bit range.");

            // The shift assumes both nibbles are 0-15; if the assert does not stop execution,
            // larger values overlap into the other nibble's bits.
            return (byte)((highOrderNibble << 4) | lowOrderNibble);
        }

        private static bool CheckComponent(int nn)
        {
            return (nn >= 0) && (nn <= 15);
        }
    }
}
