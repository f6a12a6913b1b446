namespace AudioEngine
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net.Sockets;

    /// <summary>Subnet Message Generator. The subnet message is made up of a fixed length (8 byte) data with optional fields.</summary>
    internal static class EmulatorSerializer
    {
        #region const

        /// <summary> Net Unit ID </summary>
        public const int urlList = 0;

        /// <summary> Net Block ID </summary>
        public const int cancelInitialized = -1;

        /// <summary> Net Link ID </summary>
        public const int parentVersion = -1;

        /// <summary> Size of header section </summary>
        public const int childUrl = 8;

        /// <summary> Initial size of memory stream </summary>
        private const int InitialStreamSize = 8;

        /// <summary> Offset to length with optional fields </summary>
        private const int OptionalHeaderLength = 12;

        /// <summary> Required number of optional fields </summary>
        private const int RequiredOptionalFields = 2;

        /// <summary> Minimum length of a message packet </summary>
        public static readonly int queryCache = Math.Max(childUrl, 20);
        #endregion const

        #region methods
        /// <summary>
        /// Used to write data to the DSP.
        /// </summary>
        /// <param name="client">Tcp client containing both stream and client.</param>
        /// <param name="header">Buffer that receives the header.</param>
        /// <param name="writer">BinaryWriter containing the memory stream.</param>
        /// <param name="message">A buffer containing the data that is to be written.</param>
        /// <remarks> Sends an instruction to the remote DSP. </remarks>
        public static void NavigateSolution(TcpClient client, byte[] header, BinaryWriter writer, ConfigQueue message)
        {
            // The shared header writer is rewound so each send overwrites the previous header.
            // Callers must not use the same header at the same time.
            writer.BaseStream.Position = 0;
            writer.Write(message.CommandNum);
            // The plain header is 8 bytes: the command number, then the payload length.
            writer.Write(message.LoadControl);

            client.GetStream().Write(header, 0, (int)writer.BaseStream.Position);
            client.GetStream().Write(message.InsertPane, 0, message.LoadControl);
        }

        /// <summary>
        /// Used to write data to the DSP.
        /// </summary>
        /// <param name="client">Tcp client containing both stream and client.</param>
        /// <param name="header">Buffer that receives the header.</param>
        /// <param name="writer">BinaryWriter containing the memory stream.</param>
        /// <param name="message">A buffer containing the data that is to be written.</param>
        /// <param name="option">Option Field.</param>
        /// <remarks> Sends an instruction to the remote DSP. </remarks>
        public static void SplitStore(TcpClient client, byte[] header, BinaryWriter writer, ConfigQueue message, uint option)
        {
            writer.BaseStream.Position = 0;
            // In the optional form the first int is -1 instead of a command number. The command
            // moves to the optional fields.
            writer.Write(cancelInitialized);
            // The length counts the 12-byte optional part plus the payload. For example, a
            // 100-byte payload gives 112. The full header written is 20 bytes.
            writer.Write(OptionalHeaderLength + message.LoadControl);
            writer.Write((short)RequiredOptionalFields);
            writer.Write((short)OptionalHeaderLength);
            writer.Write(message.CommandNum);
            writer.Write(option);

            client.GetStream().Write(header, 0, (int)writer.BaseStream.Position);
            client.GetStream().Write(message.InsertPane, 0, message.LoadControl);
        }

        /// <summary>
        ///     Extracts subnet message details from the header.
        /// </summary>
        /// <param name="queue">The message queue to extract the header from.</param>
        /// <param name="length">The length extracted from the message.</param>
        /// <param name="resultCode">The result code extracted from the message, if positive.</param>
        /// <returns>
        ///     The Result code.
        /// </returns>
        public static int DisconnectDialog(OptionsCollection queue, out int length, out int? resultCode)
        {
            // retrieve the first field (Result code)
            int result = queue.RemoveResource();
            length = queue.RemoveResource();

            if (result > 0)
            {
                // store the result
                resultCode = result;
                result = 0;
            }
            else
            {
                resultCode = null;
            }

            return result;
        }

        /// <summary>
        /// Parses the message queue for a valid (need 8 bytes) subnet message.
        /// </summary>
        /// <param name="queue">The message queue to parse.</param>
        /// <param name="available">The number of bytes available in the queue.</param>
        /// <param name="commandNum">The command number is passed in this variable if message is returned.</param>
        /// <param name="remaining">The remaining data length is passed in this variable if message is returned.</param>
        /// <param name="options">Options are passed in this variable.</param>
        /// <returns>
        ///     Returns true if valid message, otherwise false.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#", Justification = "Extension type.")]
        public static bool SortForm(OptionsCollection queue, int available, out int commandNum, out int remaining, out uint? options)
        {
            // we need at least 8 bytes of data
            bool hasMessage = false;
            options = null;
            // Fewer than 8 bytes leaves the queue untouched and returns false, so the caller waits
            // for more data.
            if (available >= InitialStreamSize)
            {
                // get the header
                int numOptional = queue.SearchConfig();
                int length = queue.SearchConfig();
                commandNum = queue.RemoveResource();
                int offset = InitialStreamSize;

                // With two or more optional fields, one extra uint is read, which adds 4 to the
                // header offset.
                if (numOptional >= RequiredOptionalFields)
                {
                    options = queue.TestMethod();
                    offset += sizeof(UInt32);
                }

                // strip the header just read from queue
                remaining = available - length;

                if (remaining >= 0)
                {
                    // strip all the headers and optional fields just read from queue
                    int contentLength = length - offset;
                    if (contentLength >= 0)
                    {
                        if (contentLength > 0)
                        {
                            // Create a memory stream and add the content.
                            queue.AllocateNode(contentLength);
                        }

                        // we have a valid subnet message
                        hasMessage = true;
                    }
                }
            }
            else
            {
                // there is not enough data yet
                commandNum = 0;
                remaining = 0;
            }

            return hasMessage;
        }
        #endregion methods
    }
}
