#region usings

using System;
using System.IO;

#endregion

namespace PRIRORA.UtilsLib
{
    /// <summary>
    ///     Provides convenience extension methods to BinaryReader, to support
    ///     various data types.
    /// </summary>
    public static class BigEndianReaderExtensions
    {
        /// <summary>
        /// Reverses in place and returns the same array so calls can be chained.
        /// </summary>
        private static byte[] ReverseBytes(this byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// BinaryReader.ReadBytes returns fewer bytes at end of stream instead of throwing, so a
        /// short read is turned into an EndOfStreamException here.
        /// </summary>
        private static byte[] ReadExactly(this BinaryReader reader, int count)
        {
            var bytes = reader.ReadBytes(count);

            if (bytes.Length != count)
                throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.",
                                                             count, bytes.Length));
            return bytes;
        }

        /// <summary>
        ///     <para>Reads a UInt16 from this stream, advancing the position of the underlying</para>
        ///     <para>stream by two bytes, converting from network byte order (big endian) to</para>
        ///     <para>host byte order (little endian).</para>
        /// </summary>
        /// <param name="reader"> The stream to read from </param>
        /// <returns> A UInt16 value, in host byte order </returns>
        public static ushort ReadUInt16BigEndian(this BinaryReader reader)
        {
            // The reversal assumes a little-endian host; bytes 0x01 0x02 give 0x0102 = 258.
            return BitConverter.ToUInt16(ReverseBytes(ReadExactly(reader, 2)), 0);
        }

        /// <summary>
        ///     <para>Reads an Int16 from this stream, advancing the position of the underlying</para>
        ///     <para>stream by two bytes, converting from network byte order (big endian) to</para>
        ///     <para>host byte order (little endian).</para>
        /// </summary>
        /// <param name="reader"> The stream to read from </param>
        /// <returns> An Int16 value, in host byte order </returns>
        public static short ReadInt16BigEndian(this BinaryReader reader)
        {
            return BitConverter.ToInt16(ReverseBytes(ReadExactly(reader, 2)), 0);
        }

        /// <summary>
        ///     <para>Reads a UInt32 from this stream, advancing the position of the underlying</para>
        ///     <para>stream by four bytes, converting from network byte order (big endian) to</para>
        ///     <para>host byte order (little endian).</para>
        /// </summary>
        /// <param name="reader"> The stream to read from </param>
        /// <returns> A UInt32 value, in host byte order </returns>
        public static uint ReadUInt32BigEndian(this BinaryReader reader)
        {
            return BitConverter.ToUInt32(ReverseBytes(ReadExactly(reader, 4)), 0);
        }

        /// <summary>
        ///     <para>Reads a Int32 from this stream, advancing the position of the underlying</para>
        ///     <para>stream by four bytes, converting from network byte order (big endian) to</para>
        ///     <para>host byte order (little endian).</para>
        /// </summary>
        /// <param name="reader"> The stream to read from </param>
        /// <returns> A Int32 value, in host byte order </returns>
        public static int ReadInt32BigEndian(this BinaryReader reader)
        {
            // Bytes 0xFF 0xFF 0xFF 0xFE give -2.
            return BitConverter.ToInt32(ReverseBytes(ReadExactly(reader, 4)), 0);
        }
    }
}
