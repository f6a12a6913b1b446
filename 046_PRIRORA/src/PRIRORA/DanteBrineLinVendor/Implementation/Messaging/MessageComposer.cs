/*
 * Builds outgoing vendor messages. Each public method forms a body, a 16-byte big-endian header
 * that records the body length, the concatenated payload, and a TxMessage sent under the vendor id
 * and optionally to a named device. Status requests have an empty body with unit None. Command
 * messages have an 8-byte body with unit Mp8R. The composer keeps no state behind its lazily
 * created single instance.
 */
using System;
using System.Linq;
using SolteRen.ConMon;

namespace PRIRORA.DanteBrineLinVendor.Implementation.Messaging
{
    public sealed class MessageComposer
    {
        private static readonly Lazy<MessageComposer> instance = new Lazy<MessageComposer>(() => new MessageComposer());

        private MessageComposer() { }

        public static MessageComposer Instance => instance.Value;

        private byte[] ComposeHeader(uint size, Constants.Type type, Constants.Unit unit)
        {
            // Each value is written as four reversed bytes, which is big-endian on a little-endian
            // host, and sequence is always 0. For example, size 32 becomes 00 00 00 20.
            return new [] { size, (uint)type, (uint)unit, 0u }
                .Select(BitConverter.GetBytes)
                .SelectMany(t => t.Reverse())
                .ToArray();
        }

        private byte[] ComposeStatusRequestHeader(uint size)
        {
            return ComposeHeader(size, Constants.Type.StatusRequest, Constants.Unit.None);
        }

        private byte[] ComposeCommandHeader(uint size)
        {
            return ComposeHeader(size, Constants.Type.Command, Constants.Unit.Mp8R);
        }

        private byte[] ComposeCommandBody(Constants.Command command, byte[] data = null)
        {
            // A null or wrong-length data array is replaced by two zero bytes, so device actions
            // send zero data.
            if (data == null || data.Length != 2)
            {
                data = new byte[2];
            }

            // Byte 0 is the command and bytes 2 and 3 are the data. The other five bytes are
            // written as zero, and the parser reads bytes 1, 4 and 5 back as ack, ack request and
            // return code.
            return new byte[]
            {
                (byte)command,
                0,
                data[0],
                data[1],
                0,
                0,
                0,
                0,
            };
        }

        private byte[] ComposeCommandBody(Constants.Command command, short value)
        {
            // Produces a big-endian 16-bit value: 300 (0x012C) gives 01 2C, and -3 gives FF FD.
            var data = BitConverter.GetBytes(value).Reverse().ToArray();
            return ComposeCommandBody(command, data);
        }

        private byte[] ComposeCommandBody(Constants.Command command, byte data1, byte data2)
        {
            // The channel goes into data byte 0 and the value into byte 1, so the receiver's data
            // word is channel × 256 + value.
            return ComposeCommandBody(command, new [] { data1, data2 });
        }

        public TxMessage ComposeStatusRequest(string description, string destinationDeviceName = null)
        {
            return ComposeStatusRequestMessage(Array.Empty<byte>(), description, destinationDeviceName);
        }

        public TxMessage ComposeDeviceAction(Constants.Command command, string description, string destinationDeviceName = null)
        {
            var body = ComposeCommandBody(command);
            return ComposeCommandMessage(body, description, destinationDeviceName);
        }

        public TxMessage ComposeDeviceCommand(Constants.Command command, short value, string description, string destinationDeviceName = null)
        {
            var body = ComposeCommandBody(command, value);
            return ComposeCommandMessage(body, description, destinationDeviceName);
        }

        public TxMessage ComposeChannelCommand(Constants.Command command, byte channel, byte value, string description, string destinationDeviceName = null)
        {
            var body = ComposeCommandBody(command, channel,  value);
            return ComposeCommandMessage(body, description, destinationDeviceName);
        }

        private TxMessage ComposeStatusRequestMessage(byte[] data, string description, string destinationDeviceName)
        {
            // Size is the body length times four, so the empty status body gives 0.
            var header = ComposeStatusRequestHeader((uint)data.Length * 4);
            var payload = ComposePayload(header, data);
            return ComposeTxMessage(payload, description, destinationDeviceName);
        }

        private TxMessage ComposeCommandMessage(byte[] data, string description, string destinationDeviceName)
        {
            // The 8-byte command body gives a size of 8 × 4 = 32.
            var header = ComposeCommandHeader((uint)data.Length * 4);
            var payload = ComposePayload(header, data);
            return ComposeTxMessage(payload, description, destinationDeviceName);
        }

        private MessagePayload ComposePayload(byte[] header, byte[] data)
        {
            return new MessagePayload(header.Concat(data).ToArray());
        }

        private TxMessage ComposeTxMessage(MessagePayload payload, string description, string destinationDeviceName)
        {
            // A null or empty name selects the TxMessage constructor that takes no destination
            // name.
            if (string.IsNullOrEmpty(destinationDeviceName))
            {
                return new TxMessage(Constants.BrineLinVendorId, payload, description);
            }
            return new TxMessage(destinationDeviceName, Constants.BrineLinVendorId, payload, description);
        }
    }
}
