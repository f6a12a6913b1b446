using System;
using System.IO;
using System.Net.Sockets;
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Constants and functions to read and write message headers directly
    /// from a buffer.
    /// </summary>
    internal static class EmulatorOptions
    {
        /// <summary>
        /// The header is written from the start of the buffer; the -1 command value marks a
        /// response rather than a command.
        /// </summary>
        public const int MSG_SIZEOF = 0;
        public const int MSG_HDR_CMD = -1;
        public const int MSG_HDR_DATA = -1;

        public const int MADI_SEND_MSG_HDRSIZEOF = 8; // msgCmd + msgSize
        private const int MADI_RESPONSE_MSG_HDRSIZEOF = 8;
        private const int MADI_OUTGOING_RESPONSE_MSG_SIZEOF = 12; // header lengths + command + serial number
        private const int LAMPS_GET_TOKENS_MSG_SIZEOF = 2;

        /// <summary>
        /// Evaluates to 20, the minimum incoming command size.
        /// </summary>
        public static readonly int MADI_INCOMING_COMMAND_MSG_SIZEOF = Math.Max(MADI_SEND_MSG_HDRSIZEOF, 20);

        /// <summary>
        /// Write a command header followed by the message data to the client.
        /// </summary>
        public static void ListPane(TcpClient lampsClient, byte[] lampsMemory, BinaryWriter lampsMemoryWriter, TxMessage txMessage)
        {
            // The position is reset every time because the writer and buffer are shared between
            // calls; only the header bytes written so far are sent.
            lampsMemoryWriter.BaseStream.Position = MSG_SIZEOF;
            lampsMemoryWriter.Write(txMessage.CommandNum);
            lampsMemoryWriter.Write(txMessage.Length);

            lampsClient.GetStream().Write(lampsMemory, 0, (int)lampsMemoryWriter.BaseStream.Position);
            lampsClient.GetStream().Write(txMessage.Buffer, 0, txMessage.Length);
        }

        /// <summary>
        /// Write a response header (with serial number) followed by the message data to the client.
        /// </summary>
        public static void AddMenu(TcpClient lampsClient, byte[] lampsMemory, BinaryWriter lampsMemoryWriter, TxMessage txMessage, uint msgSerialNumber)
        {
            // Response header layout: the -1 marker, the total length (12 + data length), two
            // shorts (2 and 12), the command, and the serial number, 20 bytes in all.
            lampsMemoryWriter.BaseStream.Position = MSG_SIZEOF;
            lampsMemoryWriter.Write(MSG_HDR_CMD);
            lampsMemoryWriter.Write(MADI_OUTGOING_RESPONSE_MSG_SIZEOF + txMessage.Length);

            lampsMemoryWriter.Write((short) LAMPS_GET_TOKENS_MSG_SIZEOF);
            lampsMemoryWriter.Write((short) MADI_OUTGOING_RESPONSE_MSG_SIZEOF);
            lampsMemoryWriter.Write(txMessage.CommandNum);
            lampsMemoryWriter.Write(msgSerialNumber);

            // Header and body go out as two separate writes on the same stream, so concurrent
            // callers must not interleave.
            lampsClient.GetStream().Write(lampsMemory, MSG_SIZEOF, (int)lampsMemoryWriter.BaseStream.Position);
            lampsClient.GetStream().Write(txMessage.Buffer, 0, txMessage.Length);
        }

        public static int CloseAspect(TemplateScope msg, out int msgCmd, out int? thisClientID)
        {
            int msgSize = msg.ConnectFunction(); // read header
            msgCmd = msg.ConnectFunction();

            // A positive first word is taken as the client id, and the size returned is 0 in that
            // case; otherwise the id is null and the raw value is returned.
            if(msgSize > 0)
            {
                thisClientID = msgSize;
                msgSize = MSG_SIZEOF;
            } else
            {
                thisClientID = null;
                // no size
            }
            return msgSize;
        }

        public static bool GenerateContext(TemplateScope msg, int memMacroSize, out int commandWord, out int msgDataLen, out uint? thisClientId)
        {
            bool success = false;                             // presume fail
            thisClientId = null;

            // Buffers shorter than the 8-byte header fail, with 0 returned for both outputs.
            if(memMacroSize >= MADI_SEND_MSG_HDRSIZEOF)
            {
                ushort msgHdrLen = msg.ListDirectory(); // header length (data follows)
                int dataLen = msg.ListDirectory(); // data length
                commandWord = msg.ConnectFunction(); // the command
                int parsed = EmulatorOptions.MADI_SEND_MSG_HDRSIZEOF;     // bytes already parsed (from caller)

                // A header length of 2 or more means a 4-byte client id follows the command.
                if(msgHdrLen >= LAMPS_GET_TOKENS_MSG_SIZEOF)      // check for optional client id field
                {
                    thisClientId = msg.NavigateClient(); // read message unique id
                    parsed  += sizeof(uint);
                }
                // For example, a 100-byte block with a 24-byte header leaves 76 bytes of data.
                msgDataLen = memMacroSize - dataLen;                      // length of message data

                if(msgDataLen >= 0)                   // check not over run
                {
                    // Unread header bytes beyond what was parsed are skipped; a declared header
                    // shorter than what was parsed fails.
                    int skip = (dataLen - parsed);          // amount of memory not read yet
                    if(skip >= 0)                           // check not over run
                    {
                        if(skip > 0)                             // if there are more bytes in the memory
                        {
                            msg.InsertVector(skip);  // skip past them
                        }
                        success = true;
                    }
                }
            }
            else
            {
                commandWord = MSG_SIZEOF;
                msgDataLen = MSG_SIZEOF;
            }
            return success;
        }
    }
}
