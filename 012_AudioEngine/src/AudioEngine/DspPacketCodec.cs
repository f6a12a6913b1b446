using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Frames outgoing DSP packets and parses incoming headers. Header fields are written with
    /// BinaryWriter, so each int is 4 bytes little-endian and each short is 2.
    /// </summary>
    internal static class DspPacketCodec
    {
        public const int SinglePacket = 0;

        // Child -1 is used to signify the top level "packet" contains multiple, smaller packets in this case.
        public const int ChildPacketMarker = -1;

        public const int InvalidValue = -1;

        //Command number + packet length
        public const int HeaderLength = 8;

        /// <summary>
        /// Smallest child header: two 2-byte fields (parameter count, header length) plus a 4-byte
        /// command number.
        /// </summary>
        private const int MinimumChildHeaderLength = 8;

        /// <summary>
        /// Child header with a subscription: the 8 minimum bytes plus a 4-byte subscription id.
        /// </summary>
        private const int SubscribedChildHeaderLength = 12;

        /// <summary>
        /// Largest header written: 8 for a plain packet, and 4+4+2+2+4+4 = 20 for a subscribed one,
        /// so headerBuffer must hold at least this many bytes.
        /// </summary>
        public static readonly int MaxHeaderLength = Math.Max(8, 20);

        private const int SubscribedParameterCount = 2;

        /// <summary>
        /// Writes the packet header and pushes header and content to the socket.
        /// </summary>
        /// <param name="client">TCP client to send the data to.</param>
        /// <param name="headerBuffer">Array that backs the header writer.</param>
        /// <param name="headerWriter">Binary writer that fills the header buffer.</param>
        /// <param name="message">Message about to be sent to the DSP.</param>
        public static void WritePacket(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message)
        {
            // Rewinding lets one buffer serve every packet. The bytes sent are counted from this
            // position, so skipping it would resend stale data.
            headerWriter.BaseStream.Position = 0;//Always for a new packet

            //0 Copy command data.
            headerWriter.Write(message.CommandNum);

            //4 get packet length
            headerWriter.Write(message.Length);

            // Sends only the bytes written for this header (8 here), not the whole buffer.
            client.GetStream()
                .Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position); //Header meta data
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        /// Sends one child packet wrapped in a multi-packet top-level header. The child length
        /// counts its own 12-byte header, so a 20-byte message gives 32.
        /// </summary>
        public static void WriteSubscribedPacket(TcpClient client,
            byte[] headerBuffer, BinaryWriter headerWriter, TxMessage message, uint subscriptionId) // Subscription
        {
            headerWriter.BaseStream.Position = 0;
            // A negative first word tells the reader that child packets follow, not a command
            // number.
            headerWriter.Write(ChildPacketMarker);

            //This is a sub packet within a larger array of packets. 
            headerWriter.Write(SubscribedChildHeaderLength + message.Length); //Packet meta data and packet length
            // A count of 2 makes the reader expect the subscription id after the command number.
            headerWriter.Write((short) SubscribedParameterCount); //Parameter count
            headerWriter.Write((short) SubscribedChildHeaderLength); //Child header length

            headerWriter.Write(message.CommandNum);
            headerWriter.Write(subscriptionId);
            client.GetStream()
                .Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position); //Header meta data
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        /// Returns 0 and sets commandNumber for a single packet (first word &gt; 0). Otherwise it
        /// returns the raw marker (e.g. -1) with a null commandNumber. A first word of 0 also takes
        /// the null path.
        /// </summary>
        public static int ReadPacketHeader(BookmarkSet reader, out int length, out int? commandNumber)
        {
            // The first word is read before the length, matching the order WritePacket uses.
            int num = reader.ShowEmulator();
            length = reader.ShowEmulator();
            if (num > 0)
            {
                commandNumber = num;
                num = 0;
            }
            else
            {
                commandNumber = null;
            }

            return num;
        }

        /// <summary>
        /// Returns true only when the header fits in 'available' and its declared length covers the
        /// fields read. 'remaining' is the byte count after the header, so it includes the child
        /// content.
        /// </summary>
        public static bool ReadChildHeader(BookmarkSet reader, int available, out int commandNumber, out int remaining, out uint? subscriptionId)
        {
            bool result = false;
            subscriptionId = null;

            // With fewer than 8 bytes nothing is read, so the reader position is left unchanged.
            if (available >= MinimumChildHeaderLength)
            {
                ushort parameterCount = reader.GenerateControl();
                int headerLength = reader.GenerateControl();
                commandNumber = reader.ShowEmulator();
                int headerBytesRead = MinimumChildHeaderLength;

                // Any count of 2 or more means a subscription id is present. Parameters beyond
                // that are skipped as extra bytes below.
                if (parameterCount >= 2)
                {
                    subscriptionId = reader.CleanDatabase();
                    headerBytesRead += 4;
                }

                // Example: available 40 and headerLength 12 leave remaining 28.
                remaining = available - headerLength;

                if (remaining >= 0)
                {
                    // Skips header bytes this code does not parse, so the reader ends up at the
                    // content. A negative value means the declared length is shorter than the
                    // fields already read, and the method fails.
                    int extraBytes = headerLength - headerBytesRead;
                    if (extraBytes >= 0)
                    {
                        if (extraBytes > 0)
                        {
                            reader.InsertToolbox(extraBytes);
                        }

                        result = true;
                    }
                }
            }
            else
            {
                commandNumber = 0;
                remaining = 0;
            }

            return result;
        }
    }
}
