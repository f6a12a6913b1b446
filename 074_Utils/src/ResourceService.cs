/*
 * Reads big-endian integers from a BinaryReader. Each method takes exactly the bytes it needs,
 * reverses them and converts them with BitConverter, which uses the machine's byte order; on a
 * little-endian machine, bytes 0x01 0x02 give 258 from PublishProject.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public static class ResourceService
    {
        /// <summary>
        /// Reverses the array in place and returns the same array.
        /// </summary>
        private static byte[] ReverseBytes(this byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }
        private static byte[] ReadExactly(this System.IO.BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            // ReadBytes returns fewer bytes at the end of the stream instead of throwing, so a
            // short read becomes an EndOfStreamException here.
            if (bytes.Length != count)
            {
                throw new System.IO.EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", count, bytes.Length));
            }
            return bytes;
        }
        public static ushort PublishProject(this System.IO.BinaryReader reader)
        {
            return BitConverter.ToUInt16(ReverseBytes(ReadExactly(reader, 2)), 0);
        }
        public static short ListView(this System.IO.BinaryReader reader)
        {
            return BitConverter.ToInt16(ReverseBytes(ReadExactly(reader, 2)), 0);
        }
        public static uint CleanFunction(this System.IO.BinaryReader reader)
        {
            return BitConverter.ToUInt32(ReverseBytes(ReadExactly(reader, 4)), 0);
        }
        public static int JoinMemory(this System.IO.BinaryReader reader)
        {
            return BitConverter.ToInt32(ReverseBytes(ReadExactly(reader, 4)), 0);
        }
    }
}
