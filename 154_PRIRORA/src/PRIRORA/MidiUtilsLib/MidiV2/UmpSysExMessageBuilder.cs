/*
 * Encodes one slice of a payload as an eight-byte UMP system-exclusive packet made of two 32-bit
 * words. The first two bytes pack message type 3 with the group, then the status with the byte
 * count. Up to six payload bytes fill the remaining positions. Each word is byte-reversed on
 * little-endian UMP, matching UmpSysExDataBytesReader, which reverses each word back before
 * reading.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.MidiUtilsLib.MidiV2
{
    /// <summary>
    /// This class was created in the process of writing unit tests for <see cref="MidiV2.UmpSysExDataBytesReader"/>, but may prove
    /// useful in outputting encoded UMP sys. ex. messages.
    /// </summary>
    [PublicAPI]
    public static class UmpSysExMessageBuilder
    {
        public static byte[] MakeUmpSysExMessage(int group, UmpSysExStatus status, int dataLength, int start, List<byte> payload)
        {
            PriroraAssert.Assert(MidiUtils.UmpSysExSize == 8, "UmpSysExSize is no longer 8 bytes as required by this method.");
            PriroraAssert.Assert(MidiUtils.UmpWordSize == 4, "UmpWordSize is no longer 4 bytes as required by this method.");
            // Six is the most that fits after the two header bytes, and zero is rejected as well.
            PriroraAssert.Assert(dataLength >= 1 && dataLength <= 6, "dataLength invalid.");

            // Positions beyond dataLength stay zero.
            byte[] word0Bytes = new byte[4];
            byte[] word1Bytes = new byte[4];

            word0Bytes[0] = MidiUtils.MakeOneByteFromTwoNibbles(3, group);
            word0Bytes[1] = MidiUtils.MakeOneByteFromTwoNibbles((int)status, dataLength);

            for (int i = start; i < start + dataLength; i++)
            {
                // Payload index i lands at packet position i - start + 2. For example, start 10
                // with length 6 puts payload[10] in word 0 byte 2, payload[12] in word 1 byte 0
                // and payload[15] in word 1 byte 3.
                int positionOffset = i - start + 2;
                PriroraAssert.Assert(positionOffset < 8);
                PriroraAssert.Assert(i < payload.Count);

                if (positionOffset < 4)
                {
                    PriroraAssert.Assert(positionOffset == 2 || positionOffset == 3);

                    word0Bytes[positionOffset] = payload[i];
                }
                else
                {
                    PriroraAssert.Assert(positionOffset > 3 && positionOffset < 8);

                    word1Bytes[positionOffset-4] = payload[i];
                }
            }
                
            if (MidiUtils.IsUmpLittleEndian)
            {
                Array.Reverse(word0Bytes);
                Array.Reverse(word1Bytes);
            }

            byte[] finalPacket = new byte[MidiUtils.UmpWordSize * 2];

            Buffer.BlockCopy(word0Bytes, 0, finalPacket, 0, MidiUtils.UmpWordSize);
            Buffer.BlockCopy(word1Bytes, 0, finalPacket, MidiUtils.UmpWordSize, MidiUtils.UmpWordSize);

            return finalPacket;
        }
    }
}
