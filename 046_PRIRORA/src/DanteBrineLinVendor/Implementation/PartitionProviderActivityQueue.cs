/*
 * Decodes a received message payload into event arguments through one lazily created shared
 * instance. ChangeVector wraps the payload bytes in a read-only stream and reads a 16-byte header.
 * Depending on the header type, it then reads either a unit change body or a command body; any
 * other type yields header-only arguments. The private readers consume the stream in sequence, so
 * the order of their reads defines the wire layout. Multi-byte fields are reversed before
 * BitConverter, which reads in host byte order, so on a little-endian host they are read as
 * big-endian.
 */
using System;
using System.Linq;
using System.IO;

using SolteRen.ConMon;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    class PartitionProviderActivityQueue
    {
        private PartitionProviderActivityQueue() { }

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe execution-and-publication, so concurrent first
        /// access to FindStore still builds exactly one instance.
        /// </summary>
        private static readonly Lazy<PartitionProviderActivityQueue>
        instance = new Lazy<PartitionProviderActivityQueue>(() => new PartitionProviderActivityQueue());
        public static PartitionProviderActivityQueue FindStore {
            
            get {
                return instance.Value;
            }
        }
        /// <summary>
        /// Reads four 32-bit fields, 16 bytes in total. Type and unit are cast straight to the
        /// enums, so unknown numbers pass through unchecked. If fewer than 4 bytes remain,
        /// ReadBytes returns a short array and BitConverter throws.
        /// </summary>
        private PRIRORA.DanteBrineLinVendor.Implementation.MessageHeader ReadMessageHeader(BinaryReader reader)
        {
            return new PRIRORA.DanteBrineLinVendor.Implementation.MessageHeader(
                BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                (PRIRORA.DanteBrineLinVendor.Implementation.Constants.Type)BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                (PRIRORA.DanteBrineLinVendor.Implementation.Constants.Unit)BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
                BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0)
            );
        }

        /// <summary>
        /// Reads 2 + 2 + 7 single bytes, which is 11 bytes of fields. The argument order must match
        /// the constructor's parameter order.
        /// </summary>
        private PRIRORA.DanteBrineLinVendor.Implementation.UnitChannelBlock ReadUnitChannelBlock(BinaryReader reader)
        {
            PRIRORA.DanteBrineLinVendor.Implementation.UnitChannelBlock UnitChannelBlock = new PRIRORA.DanteBrineLinVendor.Implementation.UnitChannelBlock(
                BitConverter.ToInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
                BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadSByte(),
                reader.ReadByte()
            );
            // Skips 5 padding bytes, so each block occupies 16 bytes on the wire.
            reader.ReadBytes(5);

            return UnitChannelBlock;
        }

        private PRIRORA.DanteBrineLinVendor.Implementation.UnitChangeMessage ReadUnitChangeMessage(BinaryReader reader)
        {
            // The block count is fixed at 8, giving 8 × 16 = 128 bytes before the unit number.
            PRIRORA.DanteBrineLinVendor.Implementation.UnitChannelBlock[] ucb = new PRIRORA.DanteBrineLinVendor.Implementation.UnitChannelBlock[8];
            for (ushort i = 0; i < 8; i++)
            {
                ucb[i] = ReadUnitChannelBlock(reader);
            }
            uint unitNumber = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);
            ushort[] labels = new ushort[8];
            for (ushort i = 0; i < 8; i++)
            {
                labels[i] = BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0);
            }
            // Passes the literal count 8 to match the fixed arrays. The full body is 128 + 4 + 16
            // + 8 + 4 (trailing skip) = 160 bytes after the header.
            PRIRORA.DanteBrineLinVendor.Implementation.UnitChangeMessage UnitChangeMessage = new PRIRORA.DanteBrineLinVendor.Implementation.UnitChangeMessage(
                8,
                ucb,
                unitNumber,
                labels,
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte(),
                reader.ReadByte()
            );
            reader.ReadBytes(4);

            return UnitChangeMessage;
        }

        /// <summary>
        /// Reads 6 bytes, with the 16-bit field third, and does not skip any trailing bytes.
        /// </summary>
        private PRIRORA.DanteBrineLinVendor.Implementation.CommandMessage ReadCommandMessage(BinaryReader data)
        {
            return new PRIRORA.DanteBrineLinVendor.Implementation.CommandMessage(
                data.ReadByte(),
                data.ReadByte(),
                BitConverter.ToUInt16(data.ReadBytes(2).Reverse().ToArray(), 0),
                data.ReadByte(),
                data.ReadByte()
            );
        }

        /// <summary>
        /// The header is read first because its Type field decides which body reader runs. The
        /// source device id and the caller's channel type and direction are copied into every
        /// result.
        /// </summary>
        public PRIRORA.DanteBrineLinVendor.Implementation.MessageEventArgs ChangeVector(RxMessage message, ChannelType channelType, ChannelDirection channelDirection)
        {

            BinaryReader data = new BinaryReader(
                new MemoryStream(message.Body.Payload.Data, false)
            );

            PRIRORA.DanteBrineLinVendor.Implementation.MessageHeader messageHeader = ReadMessageHeader(data);

            if (messageHeader.Type == PRIRORA.DanteBrineLinVendor.Implementation.Constants.Type.UnitChange)
            {
                PRIRORA.DanteBrineLinVendor.Implementation.UnitChangeMessage unitChangeMessage = ReadUnitChangeMessage(data);
                return new PRIRORA.DanteBrineLinVendor.Implementation.UnitChangeMessageEventArgs(messageHeader, unitChangeMessage, message.Head.SourceDeviceId, channelType, channelDirection);
            }
            else if (messageHeader.Type == PRIRORA.DanteBrineLinVendor.Implementation.Constants.Type.Command)
            {
                PRIRORA.DanteBrineLinVendor.Implementation.CommandMessage commandMessage = ReadCommandMessage(data);
                return new PRIRORA.DanteBrineLinVendor.Implementation.CommandMessageEventArgs(messageHeader, commandMessage, message.Head.SourceDeviceId, channelType, channelDirection);
            }

            // For any other type, the bytes after the header are left unread.
            return new PRIRORA.DanteBrineLinVendor.Implementation.MessageEventArgs(messageHeader, message.Head.SourceDeviceId, channelType, channelDirection);
        }
    }
}
