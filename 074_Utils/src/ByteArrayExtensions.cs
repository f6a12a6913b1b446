namespace PRIRORA.UtilsLib
{
	using System;
	using System.IO;

	public static class BinaryReaderHelpers
	{
		/// <summary>
		/// Reverses the array in place and returns the same array, so callers must not reuse the
		/// input afterwards.
		/// </summary>
		private static byte[] Reverse(this byte[] bytes)
		{
			Array.Reverse(bytes);
			return bytes;
		}

		private static byte[] ReadRequiredBytes(this BinaryReader reader, int count)
		{
			var result = reader.ReadBytes(count);

			// BinaryReader.ReadBytes returns fewer bytes at end of stream instead of throwing, so
			// a short read is turned into an exception here.
			if (result.Length != count)
			{
				throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", count, result.Length));
			}

			return result;
		}

		/// <summary>
		/// Gets a UInt16 from a BinaryReader.
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> instance.</param>
		/// <returns>UInt16.</returns>
		public static UInt16 ReadUInt16BigEndian(this BinaryReader reader)
		{
			// The reversal assumes a little-endian machine, for example bytes 0x01 0x02 become
			// 0x0201 before conversion and decode as 258.
			return BitConverter.ToUInt16(Reverse(ReadRequiredBytes(reader, 2)), 0);
		}

		/// <summary>
		/// Gets an Int16 from a BinaryReader.
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> instance.</param>
		/// <returns>Int16.</returns>
		public static Int16 ReadInt16BigEndian(this BinaryReader reader)
		{
			return BitConverter.ToInt16(Reverse(ReadRequiredBytes(reader, 2)), 0);
		}

		/// <summary>
		/// Gets a UInt32 from a BinaryReader.
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> instance.</param>
		/// <returns>UInt32.</returns>
		public static UInt32 ReadUInt32BigEndian(this BinaryReader reader)
		{
			return BitConverter.ToUInt32(Reverse(ReadRequiredBytes(reader, 4)), 0);
		}

		/// <summary>
		/// Gets an Int32 from a BinaryReader
		/// </summary>
		/// <param name="reader">The <see cref="BinaryReader"/> instance.</param>
		/// <returns>Int32</returns>
		public static int ReadInt32BigEndian(this BinaryReader reader)
		{
			return BitConverter.ToInt32(Reverse(ReadRequiredBytes(reader, 4)), 0);
		}
	}
}
