/*
 * Frames DSP messages on a TCP stream and parses the frame headers on receipt. A writer sends
 * either a legacy header of command and length, or an extended header. The extended header begins
 * with ExtendedHeaderMarker and adds a version, a header size and a sequence number; either header
 * is followed by the payload. Reading takes two steps: ReadHeaderStart decides which form arrived,
 * and ReadExtendedHeader takes the length it returned and parses the rest of an extended header.
 */
using System;
using System.Net.Sockets;
using System.IO;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal static class DspMessageProtocol
    {
        #region members

        public const int LegacyHeader = 0;
        public const int ExtendedHeaderMarker = -1;
        public const int UnknownCommand = -1;
        public const int MinExtendedHeaderLength = 8;
        private const int BaseHeaderSize = 8;
        private const int ExtendedHeaderSize = 12;
        private const int SequenceHeaderVersion = 2;

        public static readonly int ByteSize = Math.Max(BaseHeaderSize, 20);

        /// <summary>
        /// headerWriter must write into headerBuffer. Its position is reset to 0 so the buffer is
        /// reused, and only the bytes written in this call are sent, followed by the payload.
        /// </summary>
        public static void WriteMessage(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message)
        {
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(message.Length);

            client.GetStream().Write(headerBuffer, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        public static void WriteSequencedMessage(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message, uint sequenceNumber)
        {
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(ExtendedHeaderMarker);
            // The length field counts the extended fields as well as the payload, so a 100-byte
            // payload gives 112.
            headerWriter.Write(ExtendedHeaderSize + message.Length);
            headerWriter.Write((short) SequenceHeaderVersion);
            headerWriter.Write((short) ExtendedHeaderSize);
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(sequenceNumber);

            client.GetStream().Write(headerBuffer, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        /// A positive first value is a legacy command number: it is put in command and LegacyHeader
        /// is returned. A zero or negative value is returned as it is, with command null, so
        /// ExtendedHeaderMarker comes back as -1 for the caller to match.
        /// </summary>
        public static int ReadHeaderStart(ConnectionConverter reader, out int length, out int? command)
        {
            var headerType = reader.BatchBuildGroup();
            length = reader.BatchBuildGroup();

            if (headerType > 0)
            {
                command = headerType;
                headerType = LegacyHeader;
            }
            else
            {
                command = null;
            }

            return headerType;
        }

        /// <summary>
        /// Returns false when length is below MinExtendedHeaderLength, when the header length
        /// exceeds length, or when the header length is smaller than the fields already read.
        /// </summary>
        public static bool ReadExtendedHeader(ConnectionConverter reader, int length, out int command, out int payloadLength, out uint? sequenceNumber)
        {
            var status = false;
            sequenceNumber = null;

            if (length >= MinExtendedHeaderLength)
            {
                var headerVersion = reader.ReduceProcess();
                int headerLength = reader.ReduceProcess();
                command = reader.BatchBuildGroup();
                // Version, header length and command make up BaseHeaderSize; version 2 or later
                // adds the four bytes of the sequence number.
                var headerSize = BaseHeaderSize;

                if (headerVersion >= SequenceHeaderVersion)
                {
                    sequenceNumber = reader.SaveStub();
                    headerSize += sizeof(int);
                }

                payloadLength = length - headerLength;

                if (payloadLength >= 0)
                {
                    // Trace for a sequenced frame with a 100-byte payload: length 112, header
                    // length 12, payload 100, header size 12, remaining 0. A header length of 16
                    // would leave 4 bytes, which are passed to RebuildBookmark.
                    var headerRemaining = headerLength - headerSize;
                    if (headerRemaining >= 0)                        
                    {
                        if (headerRemaining > 0)
                        {
                            reader.RebuildBookmark(headerRemaining);
                        }

                        status = true;
                    }
                }
            }
            else
            {
                // Zeroed so the out parameters are assigned on this false path.
                command = 0;
                payloadLength = 0;
            }

            return status;
        }

        #endregion //members
    }
}
