/*
 * Turns a received message's payload bytes into event arguments for the message. Parse reads a
 * 16-byte header first, then uses its type to read either a unit-change body or a command body;
 * any other type yields header-only arguments. Every read advances one shared BinaryReader, so the
 * field reads must stay in wire order. Multi-byte fields are byte-reversed before BitConverter
 * converts them, so on a little-endian host they are read as big-endian.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteBrineLinVendor.Implementation;

namespace PRIRORA.DanteBrineLinVendor.Implementation
{
    internal class MessageParser
    {
		private MessageParser() { }
		/// <summary>
		/// Lazy&lt;T&gt; built this way is thread-safe, so only one parser is ever created, and
		/// only on first use of Instance.
		/// </summary>
		private static readonly Lazy<MessageParser> instance = new Lazy<MessageParser>(() => new MessageParser() );
		public static MessageParser Instance => instance.Value;
		
		/// <summary>
		/// Reads four 4-byte fields, 16 bytes in all; C# evaluates arguments left to right, which
		/// keeps the reads in field order.
		/// </summary>
		private MessageHeader ReadHeader( BinaryReader reader ) {
			return new MessageHeader( BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
				( Constants.Type )BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0),
				( Constants.Unit )BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0 ),
				BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0 ) );
		}
		
		/// <summary>
		/// One block is 16 bytes: a 2-byte signed value, a 2-byte unsigned value, seven single
		/// bytes (the sixth signed), and 5 skipped bytes.
		/// </summary>
		private UnitChannelBlock ReadUnitChannelBlock( BinaryReader reader ) {
			var block = new UnitChannelBlock( BitConverter.ToInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
				BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0),
				reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(),
				reader.ReadByte(), reader.ReadSByte(), reader.ReadByte() );
			// Discards the 5 trailing bytes so the next block starts 16 bytes after this one.
			reader.ReadBytes( 5 );
			return block;
		}

	    /// <summary>
	    /// The body is 160 bytes: 8 blocks of 16, one 4-byte value, eight 2-byte values, eight
	    /// single bytes, and 4 skipped bytes.
	    /// </summary>
	    private UnitChangeMessage ReadUnitChangeMessage( BinaryReader reader  ) {
			var blocks = new UnitChannelBlock[ 8 ];
			for ( ushort blockIndex = 0; blockIndex < 8; blockIndex++ ) {
				blocks[ blockIndex ] = ReadUnitChannelBlock( reader );
			}

			var unknown13 = BitConverter.ToUInt32(reader.ReadBytes(4).Reverse().ToArray(), 0);

			var unknown14 = new ushort[ 8 ];
			for ( ushort valueIndex = 0; valueIndex < 8; valueIndex++ ) {
				unknown14[ valueIndex ] = BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0);
			}

			var message = new UnitChangeMessage( 8, blocks, unknown13, unknown14, reader.ReadByte(), reader.ReadByte(), reader.ReadByte(),
				reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte() );
			reader.ReadBytes(4);
			return message;
		}

		/// <summary>
		/// The command body is 6 bytes: two bytes, one 2-byte value, then two more bytes, the last
		/// being the sub-code.
		/// </summary>
		private CommandMessage ReadCommandMessage( BinaryReader reader  ) {
			return new CommandMessage( reader.ReadByte(), reader.ReadByte(),
				BitConverter.ToUInt16(reader.ReadBytes(2).Reverse().ToArray(), 0 ), reader.ReadByte(),
				reader.ReadByte() );

		}

		/// <summary>
		/// A payload too short for its type throws: BitConverter rejects an array shorter than the
		/// field, and ReadByte throws EndOfStreamException.
		/// </summary>
		public MessageEventArgs Parse(RxMessage message, ChannelType channelType, ChannelDirection direction)
        {
			var reader = new BinaryReader(new MemoryStream(message.Body.Payload.Data, false));

			var header = ReadHeader(reader);
			if (header.Type == Constants.Type.UnitChange)
			{
				var unitChange = ReadUnitChangeMessage(reader);
				return new UnitChangeMessageEventArgs(header, unitChange, message.Head.SourceDeviceId, channelType, direction);
			}

			if (header.Type == Constants.Type.Command)
			{
				var command = ReadCommandMessage(reader);
				return new CommandMessageEventArgs( header, command, message.Head.SourceDeviceId, channelType, direction);
			}

			// For any other type the bytes after the header are left unread.
			return new MessageEventArgs(header, message.Head.SourceDeviceId, channelType, direction);
		}
	}
}
