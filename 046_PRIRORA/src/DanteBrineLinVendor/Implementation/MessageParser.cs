/*
 * Decodes received vendor payloads: Parse reads a 16-byte header from a read-only stream over the
 * payload and lets its type pick a fixed-length body reader, or returns header-only arguments for
 * other types. Multi-byte fields are big-endian on the wire and are byte-reversed before
 * BitConverter. The parser keeps no state, so its one lazily created instance serves all callers.
 */
using System;
using System.IO;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteBrineLinVendor.Implementation;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    internal class MessageParser
    {
        private MessageParser()
        {
        }

        private static readonly Lazy<MessageParser> instance =
            new Lazy<MessageParser>(() => new MessageParser());

        public static MessageParser Instance => instance.Value;

        private MessageHeader ReadHeader(BinaryReader reader)
        {
            // Arguments are evaluated left to right, so the four reads fill size, type, unit and
            // sequence in wire order. If fewer than 4 bytes are left, ReadBytes returns a short
            // array and BitConverter throws. Type and unit are cast without range checks.
            return new MessageHeader(
                BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                (Constants.Type)BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                (Constants.Unit)BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0));
        }

        private UnitChannelBlock ReadChannelBlock(BinaryReader reader)
        {
            var result = new UnitChannelBlock(
                BitConverter.ToInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
                BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadSByte(),
                reader.ReadByte());
            // Five padding bytes bring each block to 16 bytes, and the offsets of the next block
            // depend on this skip.
            reader.ReadBytes(5);
            return result;
        }

        private UnitChangeMessage ReadUnitChange(BinaryReader reader)
        {
            // The layout is fixed: 8 × 16 = 128 bytes of blocks, 4 for the selected channel (132),
            // 16 of diffs (148), 8 state bytes (156) and 4 trailing bytes (160), so 176 bytes with
            // the header.
            var channelArray = new UnitChannelBlock[8];

            for (ushort index = 0; index < 8; index++)
            {
                channelArray[index] = ReadChannelBlock(reader);
            }

            var selectedChannel = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);

            var channelDiffs = new ushort[8];

            for (ushort index = 0; index < 8; index++)
            {
                channelDiffs[index] = BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0);
            }

            var message = new UnitChangeMessage(
                 8,
                 channelArray,
                 selectedChannel,
                 channelDiffs,
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte(),
                 reader.ReadByte());
            reader.ReadBytes(4);
            return message;
        }

        private CommandMessage ReadCommand(BinaryReader reader)
        {
            // Reads six bytes: command, ack, a big-endian data word, ack request and return code.
            // The last two bytes of the composer's 8-byte body stay unread.
            return new CommandMessage(
                reader.ReadByte(),
                reader.ReadByte(),
                BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
                reader.ReadByte(),
                reader.ReadByte());
        }

        /// <summary>
        /// The header's Size is passed on but not checked. The type alone fixes the body length,
        /// and a short payload ends in an exception from the reader.
        /// </summary>
        public MessageEventArgs Parse(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            var memoryStream = new MemoryStream(message.Body.Payload.Data, false);
            var reader = new BinaryReader(memoryStream);

            var header = ReadHeader(reader);

            if (header.Type == Constants.Type.UnitChange)
            {
                var body = ReadUnitChange(reader);
                return new UnitChangeMessageEventArgs(header, body, message.Head.SourceDeviceId, channelType, direction);
            }

            if (header.Type == Constants.Type.Command)
            {
                var body = ReadCommand(reader);
                return new CommandMessageEventArgs(header, body, message.Head.SourceDeviceId, channelType, direction);
            }

            return new MessageEventArgs(header, message.Head.SourceDeviceId, channelType, direction);
        }
    }
}
