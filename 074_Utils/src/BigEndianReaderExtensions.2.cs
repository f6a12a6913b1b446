/*
 * Reads big-endian integers by taking exactly two or four bytes, reversing them in place and
 * decoding them with BitConverter; e.g. bytes 0x01 0x02 become 0x02 0x01, and ReadUInt16BigEndian
 * returns 258.
 */
using System;
using System.IO;

namespace PRIRORA.UtilsLib
{
  public static class BigEndianReaderExtensions
  {
    private static byte[] ReverseBytes( this byte[] bytes )
    {
      Array.Reverse(bytes);
      return bytes;
    }

    private static byte[] ReadBytesExactly( this BinaryReader reader, int count )
    {
      byte[] buffer = reader.ReadBytes(count);
      // ReadBytes returns a short array at the end of the stream, so a partial read throws instead
      // of decoding too few bytes.
      return buffer.Length == count ? buffer : throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", (object) count, (object) buffer.Length));
    }

    public static ushort ReadUInt16BigEndian( this BinaryReader reader ) => BitConverter.ToUInt16(reader.ReadBytesExactly(2).ReverseBytes(), 0);

    public static short ReadInt16BigEndian( this BinaryReader reader ) => BitConverter.ToInt16(reader.ReadBytesExactly(2).ReverseBytes(), 0);

    public static uint ReadUInt32BigEndian( this BinaryReader reader ) => BitConverter.ToUInt32(reader.ReadBytesExactly(4).ReverseBytes(), 0);

    public static int ReadInt32BigEndian( this BinaryReader reader ) => BitConverter.ToInt32(reader.ReadBytesExactly(4).ReverseBytes(), 0);
  }
}
