using JetBrains.Annotations;

namespace PRIRORA.MidiUtilsLib.MidiV2
{
    [PublicAPI]
    public class UmpSysExDataBytesReader
    {
        #region Static Fields

        /// <summary>
        /// Payload starts after the type/group byte and the status/length byte.
        /// </summary>
        private const int PayloadOffset = 2;

        #endregion

        #region Methods

        public UmpSysExDataBytesReader()
        {
        }

        /// <summary>
        /// Specialized for reading data bytes from the UMP 64-bit system exclusive messages.
        /// </summary>
        /// <param name="data">An array of raw 32-bit UMP data.</param>
        /// <param name="startIndex">An index into the <paramref name="data"/> where a valid sys. ex. UMP (64-bits) of type <see cref="UmpMessageType.DataMessageIncludingSystemExclusive"/> begins. </param>
        /// <param name="dataBytes">An array of data bytes read from the sys-ex packet. Note that this output parameter does NOT include the (leading) sys. ex. start or (trailing) sys. ex. end bytes.</param>
        /// <returns>A status code returned from the final (outputting) word read from the sys-ex packet.</returns>
        public UmpSysExStatus ReadUmpSysExDataBytes(int[] data, int startIndex, out byte[] dataBytes)
        {
            // Reads two words, so startIndex + 1 must be inside data.
            byte[] firstWord = System.BitConverter.GetBytes(data[startIndex]);
            byte[] secondWord = System.BitConverter.GetBytes(data[startIndex + 1]);
            
            if (MidiUtils.IsUmpLittleEndian)
            {
                System.Array.Reverse(firstWord);
                System.Array.Reverse(secondWord);
            }

            byte[] fullPacket = new byte[firstWord.Length + secondWord.Length];

            System.Buffer.BlockCopy(firstWord, 0, fullPacket, 0, firstWord.Length);
            System.Buffer.BlockCopy(secondWord, 0, fullPacket, firstWord.Length, secondWord.Length);
            
            // The status is the top nibble of the second byte; its low nibble is the payload byte
            // count.
            UmpSysExStatus consumedUmpSysExStatus = (UmpSysExStatus)((fullPacket[1] & 0xf0) >> 4);

            // Clamped to the 6 bytes a packet can hold, so a length nibble above 6 cannot overrun.
            // Example: 0x1F gives 6.
            int consumedPayloadLength = System.Math.Min(fullPacket[1] & 0xf, fullPacket.Length - PayloadOffset);

            dataBytes = new byte[consumedPayloadLength];

            for (int i = 0; i < consumedPayloadLength; i++)
            {
                dataBytes[i] = fullPacket[i + PayloadOffset];
            }

            return consumedUmpSysExStatus;
        }

        #endregion
    }
}
