/*
 * Reads 16- and 32-bit integers stored most significant byte first from a BinaryReader. Each
 * method reads exactly the bytes it needs, reverses them and converts with BitConverter, which on
 * a little-endian host yields the big-endian value; for example, bytes 01 02 become 02 01 and read
 * as 258.
 */
using System;
using System.IO;


namespace PRIRORA.UtilsLib
{
    public static class OptionsEventArgsServerLayout
    {
        private static byte[] ReverseBytes(this byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }


        private static byte[] ReadExactBytes(this BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            // ReadBytes returns fewer bytes at end of stream instead of throwing, so a short read
            // is turned into an EndOfStreamException here.
            if (bytes.Length != count)
                throw new EndOfStreamException(string.Format("{0} bytes required from stream, but only {1} returned.", count,
                                                             bytes.Length));
            return bytes;
        }


        public static ushort SearchPartition(this BinaryReader reader)
        {
            return BitConverter.ToUInt16(reader.ReadExactBytes(2).ReverseBytes(), 0);
        }


        public static short DeployIcon(this BinaryReader reader)
        {
            return BitConverter.ToInt16(reader.ReadExactBytes(2).ReverseBytes(), 0);
        }


        public static uint PrintStub(this BinaryReader reader)
        {
            return BitConverter.ToUInt32(reader.ReadExactBytes(4).ReverseBytes(), 0);
        }


        public static int DisconnectAspect(this BinaryReader reader)
        {
            return BitConverter.ToInt32(reader.ReadExactBytes(4).ReverseBytes(), 0);
        }
    }
}
