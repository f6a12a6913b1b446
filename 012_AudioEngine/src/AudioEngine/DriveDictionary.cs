/*
 * Frames outgoing messages onto a TCP stream and decodes incoming header fields from a reader.
 * ResolveSymbol sends a short header of command and payload length. FormatVector sends an extended
 * header that starts with the -1 marker and adds a version, a header size and a sequence number.
 * Both send the payload after the header. SearchProject and OrderActivity take header values from
 * the OutlineProvider in a fixed order, so the order of their reads must match the order in which
 * the fields arrive.
 */
using System;
using System.IO;
using System.Net.Sockets;

using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    internal static class DriveDictionary
    {
        public const int wrapperLength = 0;
        public const int wrapperAvailable = -1;
        public const int nextHandler = -1;
        public const int nextMessage = 8;
        /// <summary>
        /// Smallest header OrderActivity accepts; with fewer bytes available it reads nothing and
        /// reports invalid.
        /// </summary>
        private const int headerSize = 8;
        /// <summary>
        /// FormatVector writes this as the header size field and also counts it in the length.
        /// OrderActivity treats a sequenced header as this many bytes.
        /// </summary>
        private const int extendedHeaderSize = 12;
        /// <summary>
        /// FormatVector writes this as the version; OrderActivity reads a sequence number only when
        /// the received code is at least this value.
        /// </summary>
        private const int protocolVersion = 2;
        /// <summary>
        /// Evaluates to 20, since headerSize is 8.
        /// </summary>
        public static readonly int variable = Math.Max(headerSize, 20);

        /// <summary>
        /// Rewinds the writer to 0 so the byte count sent from headerBuffer is exactly what was
        /// just written. This relies on headerWriter writing into headerBuffer.
        /// </summary>
        public static void ResolveSymbol(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message)
        {
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(message.Length);
            client.GetStream().Write(headerBuffer, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        /// The length field counts the 12-byte extended header plus the payload, e.g. a 100-byte
        /// payload is sent with length 112.
        /// </summary>
        public static void FormatVector(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message, uint sequence)
        {
            headerWriter.BaseStream.Position = 0;
            headerWriter.Write(wrapperAvailable);
            headerWriter.Write(extendedHeaderSize + message.Length);
            headerWriter.Write((short)protocolVersion);
            headerWriter.Write((short)extendedHeaderSize);
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(sequence);
            client.GetStream().Write(headerBuffer, 0, (int)headerWriter.BaseStream.Position);
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        /// A positive first value is treated as an error: it goes to errorCode and 0 is returned,
        /// e.g. 5 gives errorCode 5 and result 0. A first value of 0 or -3 is returned as is with
        /// errorCode null. messageLength is read in every case.
        /// </summary>
        public static int SearchProject(OutlineProvider reader, out int messageLength, out int? errorCode)
        {
            int result = reader.ConnectPane();
            messageLength = reader.ConnectPane();
            if (result > 0)
            {
                errorCode = result;
                result = 0;
            }
            else
            {
                errorCode = null;
            }
            return result;
        }

        /// <summary>
        /// Example: with 30 bytes available, code 2 and length 16, the sequence is read, readPos
        /// becomes 12 and bytesRemaining is 14. The 4 leftover header bytes go to
        /// UnregisterActivator and the header is valid. With length 10 the leftover is -2 and the
        /// header is invalid, though its fields have already been read.
        /// </summary>
        public static bool OrderActivity(OutlineProvider reader, int bytesAvailable, out int commandNum, out int bytesRemaining, out uint? sequence)
        {
            bool valid = false;
            sequence = null;

            if (bytesAvailable >= headerSize)
            {
                UInt16 returnCode = reader.SelectActivity();
                int remaining = reader.SelectActivity();
                commandNum = reader.ConnectPane();
                int readPos = headerSize;

                if (returnCode >= protocolVersion)
                {
                    sequence = reader.AttachDisk();
                    readPos += 4;
                }

                bytesRemaining = bytesAvailable - remaining;
                if (bytesRemaining >= 0)
                {
                    int pageMap = remaining - readPos;
                    if (pageMap >= 0)
                    {
                        if (pageMap > 0)
                        {
                            reader.UnregisterActivator(pageMap);
                        }

                        valid = true;
                    }
                }
            }
            else
            {
                // A header that is too short yields commandNum 0, bytesRemaining 0 and a null
                // sequence.
                commandNum = 0;
                bytesRemaining = 0;
            }

            return valid;
        }
    }
}
