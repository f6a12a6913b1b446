using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    ///     Dsp client protocol.
    /// </summary>
    internal static class WindowAttribute
    {
        public const int previousKeywords = 0;
        public const int urlInstance = -1;
        public const int generatorCache = -1;
        public const int lastUri = 8;

        // Response header length without fsn number
        private const int HeaderLength = 8;

        // Command header length
        private const int CommandHeaderLength = 12;

        private const int ChannelNumber = 2;

        /// <summary>
        ///     Finds minimum packet length so that the returned packet length is always positive.
        /// </summary>
        public static readonly int variableToken = Math.Max(8,
            20);

        /// <summary>
        ///     Sends a fixed-length protocol command send without request data to the server.
        /// </summary>
        public static void ListConnection(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter,
            TxMessage message)
        {
            // The header writer is reused per send, so it is rewound and only the bytes written
            // this time are sent.
            headerWriter.BaseStream.Position = 0;
            // Send a send header so the server can check us out.
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(message.Length);
            client.GetStream().Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position);

            // Send Message
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        ///     Sends a protocol command with request data to the server.
        /// </summary>
        public static void RebuildControl(TcpClient client, byte[] headerBuffer, BinaryWriter headerWriter,
            TxMessage message, uint fsn)
        {
            headerWriter.BaseStream.Position = 0;
            // Send a send header so the server can check us out.
            headerWriter.Write(-1); // sequence number
            // With a 100-byte message the payload length written is 112.
            headerWriter.Write(CommandHeaderLength + message.Length); // payload length
            headerWriter.Write((short) ChannelNumber); // channel number
            // Six writes of 4, 4, 2, 2, 4 and 4 bytes make up the 12 bytes of CommandHeaderLength.
            headerWriter.Write((short) CommandHeaderLength); // header length
            headerWriter.Write(message.CommandNum);
            headerWriter.Write(fsn);
            client.GetStream().Write(headerBuffer, 0, (int) headerWriter.BaseStream.Position);

            // Send Message
            client.GetStream().Write(message.Buffer, 0, message.Length);
        }

        /// <summary>
        ///     Reads a response payload header from a response payload.
        /// </summary>
        /// <param name="response">
        ///     Currrent response payload.
        /// </param>
        /// <param name="clientId">
        ///     out - client id
        /// </param>
        /// <param name="responseLength">
        ///     out - response length (null if not positive)
        /// </param>
        /// <returns>
        ///     Offset of response buffer; negative if payload length is inconsistent
        /// </returns>
        public static int DisableRegistry(CommandTree response, out int clientId, out int? responseLength)
        {
            var offset = response.ShowPackage();
            clientId = response.ShowPackage();
            // A positive first value is taken as the response length and the offset becomes 0;
            // zero or negative is returned as the offset with no length.
            if (offset > 0)
            {
                responseLength = offset;
                offset = 0;
            }
            else
                responseLength = null;
            return offset;
        }

        /// <summary>
        ///     Reads a response payload header from a response payload.
        /// </summary>
        /// <param name="response">
        ///     Currrent response payload.
        /// </param>
        /// <param name="payloadLength">
        ///     Length of current response payload.
        /// </param>
        /// <param name="commandNum">
        ///     out - command number
        /// </param>
        /// <param name="bodyLength">
        ///     out - body length
        /// </param>
        /// <param name="fsn">
        ///     out - fsn number (null if not present)
        /// </param>
        /// <returns>
        ///     True if the current response payload appears valid.
        /// </returns>
        public static bool ViewPartition(CommandTree response, int payloadLength, out int commandNum, out int bodyLength,
            out uint? fsn)
        {
            var ok = false;
            fsn = null;
            if (payloadLength >= HeaderLength)
            {
                var totalLength = response.HideEmulator();
                int cmdLength = response.HideEmulator();
                commandNum = response.ShowPackage();
                var headerLength = HeaderLength;
                // A total length of 2 or more means a 4-byte fsn follows, making the expected
                // header 12 bytes instead of 8.
                if (totalLength >= 2)
                {
                    fsn = response.DeleteAction();
                    headerLength += 4 /* sizeof(uint) */;
                }

                // Body is what remains after the header length the sender declared; a declared
                // length above the payload fails the check.
                bodyLength = payloadLength - cmdLength;
                if (bodyLength >= 0)
                {
                    var extraLength = cmdLength - headerLength;
                    if (extraLength >= 0)
                    {
                        // Skips header bytes beyond those parsed so the reader sits at the body; a
                        // declared header shorter than parsed fails.
                        if (extraLength > 0)
                            response.ReduceDomain(extraLength);
                        ok = true;
                    }
                }
            }
            else
            {
                commandNum = 0;
                bodyLength = 0;
            }

            return ok;
        }
    }

    internal sealed class WindowEventArgs : IOException
    {
        public WindowEventArgs(string message)
            : base(message)
        {
        }
    }
}
