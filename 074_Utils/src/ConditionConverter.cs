/*
 * Extension methods decode 16- and 32-bit integers from a BinaryReader with the byte order
 * reversed, so on a little-endian host the stream is read as big-endian. Each reader takes its
 * exact byte count through ReadBytesExactly, so a short stream throws EndOfStreamException rather
 * than returning a partial value.
 */
using System;
using System.IO;

namespace PRIRORA.UtilsLib
{
	public static class ConditionConverter
	{
		private static byte[] ReverseBytes(this byte[] bytes)
		{
			Array.Reverse(bytes);
			return bytes;
		}

		private static byte[] ReadBytesExactly(this BinaryReader reader, int count)
		{
			byte[] array = reader.ReadBytes(count);
			if (array.Length != count)
			{
				throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", count, array.Length));
			}
			return array;
		}

		public static ushort PublishServer(this BinaryReader reader)
		{
			// Example: stream bytes 0x01 0x02 are reversed to 0x02 0x01 and decode to 258 on a
			// little-endian host.
			return BitConverter.ToUInt16(reader.ReadBytesExactly(2).ReverseBytes(), 0);
		}

		public static short CloneServer(this BinaryReader reader)
		{
			return BitConverter.ToInt16(reader.ReadBytesExactly(2).ReverseBytes(), 0);
		}

		public static uint ProcessToolbar(this BinaryReader reader)
		{
			return BitConverter.ToUInt32(reader.ReadBytesExactly(4).ReverseBytes(), 0);
		}

		public static int ViewTeltanex(this BinaryReader reader)
		{
			return BitConverter.ToInt32(reader.ReadBytesExactly(4).ReverseBytes(), 0);
		}
	}
}
