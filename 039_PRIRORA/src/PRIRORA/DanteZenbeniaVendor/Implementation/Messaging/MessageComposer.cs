/*
 * Builds outgoing vendor messages through a single lazily created instance. Each payload is a
 * four-byte header of version, command and two zero bytes, followed by a command-specific body.
 * The payload is then wrapped in a TxMessage tagged with the vendor id, and addressed to a named
 * device only when a non-empty name is given. Status and version requests carry empty bodies, and
 * channel set commands carry a twelve-byte body.
 */
using SolteRen.ConMon;
using PRIRORA.DanteZenbeniaVendor.Implementation;
using PRIRORA.DanteZenbeniaVendor.Implementation.Messaging;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.DanteZenbeniaVendor.Implementation.Messaging
{
    public sealed class MessageComposer
   {
        private MessageComposer()
        {
        }

        private static readonly System.Lazy<MessageComposer> instance = new System.Lazy<MessageComposer>(() => new MessageComposer());

        public static MessageComposer Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private byte[] GenerateHeader(byte version, Constants.Command command)
        {
            // Bytes 2 and 3 start as zero, and only the version 2 channel layout writes into them.
            return new byte[] { version, (byte)command, 0, 0 };
        }

        /// <summary>
        /// Delegates to GenerateHeader, so both produce the same four bytes.
        /// </summary>
        private byte[] GenerateRoutingHeader(byte version, Constants.Command command)
        {
            return GenerateHeader(version, command);
        }

        public TxMessage ComposeStatusRequest(string description, string destinationDeviceName = null)
        {
            // Version 2 with an empty body, so the payload is just the four header bytes.
            return ComposeCommand(2, Constants.Command.GetAllPre, new byte[] { }, description, destinationDeviceName);
        }

        public TxMessage ComposeVersionRequest(string description, string destinationDeviceName = null)
        {
            // Version 1 with an empty body, likewise four bytes in total.
            return ComposeCommand(1, Constants.Command.GetVer, new byte[] { }, description, destinationDeviceName);
        }

        public TxMessage ComposeChannelSetCommand(byte channel, ushort gain, bool pad, bool phantom, byte[] deviceIdBytes, string description, string destinationDeviceName = null)
        {
            // The version is fixed at 1, so the body takes the first layout below.
            byte version = 1;

            var header = GenerateRoutingHeader(version, Constants.Command.SetMicPre);

            // Four bytes of channel settings come first, then eight for the device id; bytes left
            // unwritten stay zero.
            var body = new byte[12];

            if (version == 1)
            {
                body[0] = channel;
                // Gain 0x8100 is written as 0x00 then 0x81, the little-endian order MessageParser
                // reads back.
                body[1] = (byte)(gain & 0xFF);
                body[2] = (byte)((gain >> 8) & 0xFF);
                // Flag bits: 0x02 is phantom and 0x01 is pad, the same bits MessageParser decodes.
                body[3] = (byte)((phantom ? 0x02 : 0) + (pad ? 1 : 0));
            }
            else if (version == 2)
            {
                header[2] = channel;
                header[3] = 80;
                body[0] = (byte)(gain & 0xFF);
                body[1] = (byte)((gain >> 8) & 0xFF);
                body[2] = (byte)((phantom ? 0x02 : 0) + (pad ? 1 : 0));
                body[3] = 0;
            }

            // Copies the first eight id bytes; a shorter array throws, and null leaves bytes 4 to
            // 11 zero.
            if (deviceIdBytes != null)
            {
                foreach (var i in Enumerable.Range(0, 8))
                {
                    body[4 + i] = deviceIdBytes[i];
                }
            }

            var messagePayload = ComposeMessage(header, body);

            return ComposeMessageWrap(messagePayload, description, destinationDeviceName);
        }

        private TxMessage ComposeCommand(byte version, Constants.Command command, IEnumerable<byte> body, string description, string destinationDeviceName = null)
        {
            var header = GenerateRoutingHeader(version, command);
            var messagePayload = ComposeMessage(header, body);

            return ComposeMessageWrap(messagePayload, description, destinationDeviceName);
        }

        private MessagePayload ComposeMessage(IEnumerable<byte> header, IEnumerable<byte> body)
        {
            // Concatenates the header and body into one new byte array.
            return new MessagePayload(header.Concat(body).ToArray());
        }

        private TxMessage ComposeMessageWrap(MessagePayload messagePayload, string description, string destinationDeviceName = null)
        {
            // A null or empty name selects the TxMessage constructor that takes no destination
            // name.
            if (string.IsNullOrEmpty(destinationDeviceName))
            {
                return new TxMessage(Constants.ZenbeniaVendorId, messagePayload, description);
            }
            else
            {
                return new TxMessage(destinationDeviceName, Constants.ZenbeniaVendorId, messagePayload, description);
            }
        }
    }
}
