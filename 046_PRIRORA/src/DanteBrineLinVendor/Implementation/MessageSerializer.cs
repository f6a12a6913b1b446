/*
 * Turns a received message's payload bytes into event arguments. Deserialize reads a 16-byte
 * header from a read-only stream, then picks a body reader by header type: unit-change, command,
 * or none for any other type. The readers share one BinaryReader, so they must run in wire order.
 * Each advances the position by exactly its field widths plus any skipped padding. Multi-byte
 * fields are big-endian: their bytes are reversed before BitConverter, which decodes correctly on
 * a little-endian host.
 */
using PRIRORA.DanteBrineLinVendor.Implementation;
using Constants = PRIRORA.DanteBrineLinVendor.Implementation.Constants;
using SolteRen.ConMon;
using System;
using System.IO;
using System.Linq;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    /// <summary>
    /// Message serializer.
    /// </summary>
    internal class MessageSerializer
    {
        #region Construction

        /// <summary>
        /// A private constructor leaves the lazy instance as the only way to get a serializer.
        /// </summary>
        private MessageSerializer() { }

        /// <summary>
        /// Gets a singleton instance of this type.
        /// </summary>
        private static readonly Lazy<MessageSerializer> instance = new Lazy<MessageSerializer>(() => new MessageSerializer());
        /// <summary>
        /// Lazy with a factory defaults to thread-safe creation, so the serializer is built once,
        /// on first access.
        /// </summary>
        public static MessageSerializer Instance { get { return instance.Value; } }

        #endregion

        private MessageHeader ReadHeader(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so the four 4-byte reads fill the parameters
            // in wire order. For example, bytes 00 00 00 02 reverse to 02 00 00 00, which
            // BitConverter reads as 2.
            return new MessageHeader(
                BitConverter.ToUInt32(reader.ReadBytes(sizeof(uint)).Reverse().ToArray(), 0),
                (Constants.Type)BitConverter.ToUInt32(reader.ReadBytes(sizeof(uint)).Reverse().ToArray(), 0),
                (Constants.Unit)BitConverter.ToUInt32(reader.ReadBytes(sizeof(uint)).Reverse().ToArray(), 0),
                BitConverter.ToUInt32(reader.ReadBytes(sizeof(uint)).Reverse().ToArray(), 0));
        }

        private UnitChannelBlock ReadUnitChannelBlock(BinaryReader reader)
        {
            // The block holds two 2-byte fields and seven single bytes, 11 bytes in all; the
            // seventh byte is read as signed.
            var block = new UnitChannelBlock(
                BitConverter.ToInt16(reader.ReadBytes(sizeof(short)).Reverse().ToArray(), 0),
                BitConverter.ToUInt16(reader.ReadBytes(sizeof(ushort)).Reverse().ToArray(), 0),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadSByte(),
                reader.ReadByte());

            // These 5 padding bytes bring each block to 16 bytes; without the skip, the next block
            // would start misaligned.
            reader.ReadBytes(5);

            return block;
        }

        private UnitChangeMessage ReadUnitChange(BinaryReader reader)
        {
            // The body is 8 blocks of 16 bytes (128), a 4-byte vector, 8 routes of 2 bytes (16), 8
            // single bytes and 4 padding bytes, 160 bytes in all.
            var unitChannelBlocks = new UnitChannelBlock[8];
            for (ushort i = 0; i < 8; i++)
            {
                unitChannelBlocks[i] = ReadUnitChannelBlock(reader);
            }

            var vector = BitConverter.ToUInt32(reader.ReadBytes(sizeof(uint)).Reverse().ToArray(), 0);

            var routes = new ushort[8];
            for (ushort i = 0; i < 8; i++)
            {
                routes[i] = BitConverter.ToUInt16(reader.ReadBytes(sizeof(ushort)).Reverse().ToArray(), 0);
            }

            var unitChangeMessage = new UnitChangeMessage(
                8,
                unitChannelBlocks,
                vector,
                routes,
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte());

            // Skips the trailing 4 bytes so the position ends after the full body.
            reader.ReadBytes(4);

            return unitChangeMessage;
        }

        private CommandMessage ReadCommand(BinaryReader reader)
        {
            // The command body is 6 bytes: two single bytes, a big-endian 16-bit value, then two
            // more single bytes.
            return new CommandMessage(
                reader.ReadByte(),
                reader.ReadByte(),
                BitConverter.ToUInt16(reader.ReadBytes(sizeof(ushort)).Reverse().ToArray(), 0),
                reader.ReadByte(),
                reader.ReadByte());
        }

        /// <summary>
        /// Deserializes a received message into event arguments.
        /// </summary>
        /// <param name="message">The received message.</param>
        /// <param name="channelType">The channel type the message arrived on.</param>
        /// <param name="direction">The channel direction.</param>
        /// <returns>The event arguments describing the message.</returns>
        public MessageEventArgs Deserialize(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
            // If the payload is short, ReadBytes returns fewer bytes and BitConverter throws
            // ArgumentException, while ReadByte throws EndOfStreamException.
            var reader = new BinaryReader(new MemoryStream(message.Body.Payload.Data, false));

            var header = ReadHeader(reader);

            if (header.Type == Constants.Type.UnitChange)
            {
                var unitChange = ReadUnitChange(reader);
                return new UnitChangeMessageEventArgs(header, unitChange, message.Head.SourceDeviceId, channelType, direction);
            }
            else if (header.Type == Constants.Type.Command)
            {
                var command = ReadCommand(reader);
                return new CommandMessageEventArgs(header, command, message.Head.SourceDeviceId, channelType, direction);
            }

            // For an unrecognised type only the header is parsed, and any remaining payload bytes
            // are ignored.
            return new MessageEventArgs(header, message.Head.SourceDeviceId, channelType, direction);
        }
    }
}
